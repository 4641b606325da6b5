/*
 * Fills a camp's UI card with the camp's localized name and its unit's full image, and can open a
 * troop info popup for that unit. SetCampData stores the camp data and evolution together and
 * refreshes at once, so the card always shows the last pair passed in.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CampDataDisplay : MonoBehaviour
{
    #region Members
    public Text         m_name;
    public Image        m_unitImage;

    private CampData    _campData;
    private CampEvolution _campUpgrade;
    #endregion

    public void SetCampData(CampData p_campData, CampEvolution p_campUpgrade)
    {
        _campData = p_campData;
		_campUpgrade = p_campUpgrade;
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        if (_campData != null)
        {
            if (m_name != null)
			{
				string text=EVDENIX.Unity.LanguageManager.GetStringForKey(_campData.m_nameKey);
				// The localized name may contain a "[1]" placeholder, which takes the evolution's
				// upgrade level: at level 3, "Camp [1]" becomes "Camp 3". With no evolution, the
				// placeholder stays as it is.
				if (_campUpgrade != null)
				{
					text=text.Replace("[1]",_campUpgrade.m_upgrade.m_level.ToString());
				}
                m_name.text = text;
			}
            if (m_unitImage != null)
                m_unitImage.sprite = _campData.m_unit.m_imageFull;
        }
    }

	public void OpenUnitInfo()
	{
		// The info popup opens only once the tutorial is done and the camp has a unit.
		if (_campData!=null && _campData.m_unit!=null && Session.UserCurrent.TutoState == TutorialState.Done)
		{
			GameObject prefab=Instantiate(Prefabs.PopupTroopInfo);
			UnitDataDisplay display=prefab.GetComponent<UnitDataDisplay>();
			display.SetUnitData(_campData.m_unit, true, false);
			PopupSystem.AddPopup(prefab, BlurMode.Normal);
		}
	}
}
