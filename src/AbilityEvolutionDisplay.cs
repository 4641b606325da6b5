/*
 * Shows one unit evolution in the UI: the localized description, the icon from the sprite
 * collection, and a greyed-out icon while the evolution is locked.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityEvolutionDisplay : MonoBehaviour {

    public Text m_abilityDescription;
    public Image m_abilityIcon;


    public void Awake() {
        if(m_abilityIcon != null && m_abilityIcon.materialForRendering != null) {
            // A private copy of the material is made, so setting _Desaturate below greys only this
            // icon and not every Image that shares the material.
            m_abilityIcon.material = Instantiate(m_abilityIcon.materialForRendering);
        }
    }

    public void SetUnitEvolution(UnitEvolution _evolution) {
        if(_evolution != null) {
            m_abilityDescription.text = EVDENIX.Unity.LanguageManager.GetStringForKey(_evolution.DescriptionKey);

            Sprite icon = SpriteCollection.Get(_evolution.IconName);
            if(icon != null) {
                m_abilityIcon.sprite = icon;
            }
            else {
                // With no sprite found, the icon is made fully transparent instead of keeping its
                // previous sprite.
                m_abilityIcon.color = new Color(0f, 0f, 0f, 0f);
            }

            // Desaturate is 1 when locked and 0 when unlocked; a material without the property is
            // left as it is.
            if(m_abilityIcon != null && m_abilityIcon.material != null && m_abilityIcon.material.HasProperty("_Desaturate")) {
                if(!_evolution.Locked) {
                    m_abilityIcon.material.SetFloat("_Desaturate", 0f);
                }
                else {
                    m_abilityIcon.material.SetFloat("_Desaturate", 1f);
                }
            }
        }
    }

}
