/*
 * Shows a troop's image and the maximum squad size a given hero can lead with it. The image is
 * desaturated through a _Desaturate material property when the troop is unavailable or not in the
 * current user's camps. Awake copies the rendering material so the desaturation affects only this
 * image.
 */
using UnityEngine;
using UnityEngine.UI;

public class TroopSquadSizeDisplay : MonoBehaviour
{
	public Image        m_troopImage;
	public Text         m_squadSizeLabel;
	public Color        m_squadSizeIncreaseColor;

	private void Awake()
	{
		if (m_troopImage != null && m_troopImage.materialForRendering != null)
			m_troopImage.material = Instantiate<Material>(m_troopImage.materialForRendering);
	}

	public void SetUnitForHero(UnitData p_hero, UnitData p_troop)
	{
		if (p_troop != null && p_hero != null)
		{
            m_troopImage.gameObject.SetActive(true);
			m_troopImage.sprite = p_troop.m_imageFull;

			UnitEvolution leadershipEvolution = UnitEvolutionsContainer.GetLeadershipEvolution(p_hero, p_troop);
			int squadSize = Squad.MaxNumberOfUnit(p_hero, p_troop);
			// The troop counts as owned when any camp of the current user holds this troop's data.
			bool owned = Session.UserCurrent.m_camps.Find(c => c.Data.m_unit == p_troop) != null;

			// Set color `unit not Unlocked`
			Color tmp = m_troopImage.color;
			Color tmp2 = m_squadSizeLabel.color;

			// Unlocked and owned troops show in full color, and other troops are desaturated.
			if (p_troop.m_availability != Availability.No && owned == true)
			{
				// Is Unlocked and owned
				if (m_troopImage.material.HasProperty("_Desaturate"))
					m_troopImage.material.SetFloat("_Desaturate", 0f);

				tmp.a = 1f;
				tmp2.a = 1f;
			}
			else
			{
				if (m_troopImage.material.HasProperty("_Desaturate"))
					m_troopImage.material.SetFloat("_Desaturate", 1f);

				tmp.a = 1f;
				tmp2.a = 1f;
			}

			m_troopImage.color = tmp;
			m_squadSizeLabel.color = tmp2;


			string squadSizeString = squadSize.ToString();

			// If the hero's leadership evolution for this troop has a next step, a colored "+1" is
			// appended, for example "4" followed by "+1".
			if (leadershipEvolution != null && leadershipEvolution.NextEvolution != null)
			{
				int increase = 1;
				if (increase > 0)
				{
					Color squadSizeIncreaseColor = m_squadSizeIncreaseColor;
					if (p_troop.m_availability == Availability.No || owned == false)
					{
						// These luminance weights turn the increase color grey for locked troops.
						// Pure red (1,0,0) becomes a grey of 0.30.
						var unlockedColorWeight = new Vector3(0.30f, 0.59f, 0.11f);
						var dot = Vector3.Dot(unlockedColorWeight, new Vector3(squadSizeIncreaseColor.r, squadSizeIncreaseColor.g, squadSizeIncreaseColor.b));
						squadSizeIncreaseColor = new Color(dot, dot, dot, squadSizeIncreaseColor.a);
					}

					squadSizeString += EVDENIX.Unity.Utils.GetColorString(squadSizeIncreaseColor, "+" + increase);
				}
			}

			// An unowned troop shows "?", which replaces the size and any suffix.
			if (owned == false)
				squadSizeString = "?";

			m_squadSizeLabel.text = squadSizeString;
		}
		else
		{
			// A null hero or troop hides the image and clears the label.
			m_troopImage.gameObject.SetActive(false);
			m_squadSizeLabel.text = string.Empty;
		}
	}
}
