/*
 * Shows one hero unit in a recruitment list: its buy text, backgrounds, recruited label and price,
 * refreshed when the unit is set and whenever the cell is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using EVDENIX;

public class BuyHeroCell : MonoBehaviour
{
    public Text m_textBuy;
    public PriceContainer m_price;
    public Button m_button;
    public Text m_textRecruited;
    public Image m_lockedBackground;
    public Image m_buyBackground;

    private UnitData _unit;

    public void SetUnitData(UnitData p_unit)
    {
        _unit = p_unit;
        UpdateDisplay();
    }

    private void OnEnable()
    {
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        if (_unit != null)
        {
            // Craftable means available and not yet unlocked by the user. In that state the buy
            // text is hidden and only the locked background shows.
            bool availableToCraft = _unit.m_availability == Availability.Available && !Session.UserCurrent.m_unlockedUnits.Contains(_unit);
            int numberOfUnits = Session.UserCurrent.UnitRoster.NumberOfUnit(_unit);
            // The level shown is at least 1.
            string unitLevelString = Mathf.Max(1, UnitEvolutionsContainer.GetUnitLevel(_unit)).ToString();

            if (_unit.m_availability == Availability.ComingSoon)
            {
                m_textBuy.text = EVDENIX.Unity.LanguageManager.GetStringForKey("common.nextherosoon");
            }
            else
            {
                m_textBuy.text = EVDENIX.Unity.LanguageManager.GetStringForKey("buyhero.button").Replace("[1]", unitLevelString).Replace("[UNIT]", _unit.LocalizedName);
            }

            m_textBuy.enabled = !availableToCraft;

            if (m_button != null)
            {
                // Coming-soon units also use the locked background as the button's graphic.
                if (availableToCraft || _unit.m_availability == Availability.ComingSoon)
                {
                    m_button.targetGraphic = m_lockedBackground;
                }
                else
                {
                    m_button.targetGraphic = m_buyBackground;
                }
            }
            if (m_lockedBackground != null)
            {
                m_lockedBackground.gameObject.SetActive(availableToCraft);
            }
            if (m_buyBackground != null)
            {
                // The buy background shows only while none of the unit is owned and it is not
                // craftable.
                m_buyBackground.gameObject.SetActive(numberOfUnits == 0 && !availableToCraft);
            }

            // When no unit is owned, the recruited text keeps whatever it showed before.
            if (m_textRecruited != null && numberOfUnits > 0)
            {
                m_textRecruited.text = EVDENIX.Unity.LanguageManager.GetStringForKey("hero.recruited").Replace("[HERO_NAME]", _unit.LocalizedName);
            }

            if (m_price != null)
            {
                Price price = UnitContent.PriceForUnit(_unit.m_nameKey);
                // Shows the first currency in the price with a positive amount. A price of all
                // zeros leaves the price container unchanged.
                Money moneyToDisplay = price.m_values.Find(m => m.m_value > 0);
                if (moneyToDisplay != null)
                {
                    m_price.UpdateWith(moneyToDisplay);
                }
            }
        }
    }
}
