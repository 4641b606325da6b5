/*
 * Shows a leadership evolution as the current value plus the gain to the next level, with the icon
 * of the unit's leadership troop. Each level's value is the first mutagen of that level's data,
 * cast to int.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeadershipEvolutionDisplay : MonoBehaviour
{
    public UnityEngine.UI.Image m_troopIcon;
    public UnityEngine.UI.Text m_leadershipEvolutionText;	

	public Color m_upgradeColor;

    public void SetUnitEvolution(UnitEvolution _unitEvolution)
    {
        if (_unitEvolution != null)
        {
            if (m_leadershipEvolutionText != null)
            {
                int? currentValue = GetMutagenValue(_unitEvolution.CurrentEvolution);
                int? nextValue = GetMutagenValue(_unitEvolution.NextEvolution);
                string descriptionChange = string.Empty;

                // A missing current level counts as 0. With no next level, only the current value
                // is shown. For example, current 5 and next 8 shows 5 followed by a colored +3.
                if (currentValue == null)
                {
                    currentValue = 0;
                }
                descriptionChange = currentValue.ToString();

                if (nextValue != null)
                {
                    descriptionChange += " " + EVDENIX.Unity.Utils.GetColorString(m_upgradeColor, "+" + (nextValue - currentValue));
                }   
                m_leadershipEvolutionText.text = descriptionChange;
            }

			if (m_troopIcon != null)
			{
                m_troopIcon.sprite = GetTroopSprite(_unitEvolution);
			}
        }
    }   

    private int? GetMutagenValue(UnitEvolutionData _unitEvolutionData)
	{
        int? result = null;
        if(_unitEvolutionData != null)
        {
            List<string> mutagens = _unitEvolutionData.m_mutagens;
            if (mutagens != null && mutagens.Count > 0)
            {
                // Only the first mutagen is read; any others are ignored.
                result = (int)MutagenDataBase.Mutagen(mutagens[0]).m_value;
            }
        }
        return result;
	}

    private Sprite GetTroopSprite(UnitEvolution _unitEvolution)
    {
        Sprite sprite = null;

        UnitData unitTroop = _unitEvolution.LeadershipTroop; 
        if (unitTroop != null)
        {
            sprite = unitTroop.m_imageFull;
        }

        return sprite;
    }
}
