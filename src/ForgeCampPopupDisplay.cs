/*
 * Controls the forge popup: selecting a non-hero unit evolution cell opens the
 * "UIPopupForgeCampEvolution" details popup and fills its evolution and unit displays. On Start, a
 * troop evolution that is already upgrading is fed through the same handler as a made-up
 * selection, so its details open at once. OpenInfo shows a generic info popup with the forge title
 * and text.
 */
using UnityEngine;
using EVDENIX.Unity;

public class ForgeCampPopupDisplay : MonoBehaviour
{
	private void Awake()
	{
		NotificationSystem.Subscribe(this);
	}

	private void Start()
	{
		UnitEvolution upgradingEvolution = UnitEvolutionsContainer.GetUpgradingEvolution();
		if (upgradingEvolution != null && upgradingEvolution.UnitData != null && !upgradingEvolution.UnitData.m_isHero)
		{
			// Reuses the selection handler, so the opening behaviour stays the same as for a real
			// cell click.
			HandleEvent(new CellSelectionEvent(upgradingEvolution, null));
		}
	}

	public void HandleEvent(CellSelectionEvent p_event)
	{
		if (p_event.m_object != null)
		{
			// Objects that are not UnitEvolution give null here and are ignored, as are heroes.
			UnitEvolution unitEvolution = p_event.m_object as UnitEvolution;
			if (unitEvolution != null && !unitEvolution.UnitData.m_isHero)
			{
				GameObject heroEvolutionDetailsDisplayRessource = Resources.Load("UIPopupForgeCampEvolution") as GameObject;
				if (heroEvolutionDetailsDisplayRessource != null)
				{
					GameObject popup = PopupSystem.CreateAndShowPopup(heroEvolutionDetailsDisplayRessource, BlurMode.NoBlur);

					// Both components are optional on the popup; each is filled only if present.
					HeroEvolutionDetailsDisplay display = popup.GetComponent<HeroEvolutionDetailsDisplay>();
					if (display != null)
					{
						display.SetUnitEvolution(unitEvolution);
					}
					
					UnitDataDisplay unitDataDisplay = popup.GetComponent<UnitDataDisplay>();
					if (unitDataDisplay != null)
					{
						unitDataDisplay.SetUnitData(unitEvolution.UnitData, true, false);
					}
				}
			}
		}
	}

	public void OpenInfo()
	{
		GameObject instancePopupInfo = Instantiate(Prefabs.PopupInfo) as GameObject;
		PopupInfoDisplay popupInfoDisplay = instancePopupInfo.GetComponent<PopupInfoDisplay>();
		popupInfoDisplay.UpdateInfo(LanguageManager.GetStringForKey("forge"), LanguageManager.GetStringForKey("forge.info"));
		// Added with normal blur, unlike the details popup, which uses no blur.
		PopupSystem.AddPopup(instancePopupInfo, BlurMode.Normal);
	}
}
