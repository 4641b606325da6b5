/*
 * Shows one amount of money: a label that is either the plain formatted value or a localized
 * template with the value substituted, a currency icon, and an optional background. Colors flag
 * negative amounts and, when `_displayState` is on, amounts the player cannot afford.
 * `SetLocalizationKey` stores the template and redraws the current money.
 */
using EVDENIX.Unity;
using UnityEngine;
using UnityEngine.UI;

public class PriceContainer : MonoBehaviour {

    [Space(10)]
    public Image m_moneyIcon;
    public Text m_priceLabel;
    public Outline m_outline;
    public Image m_Background;
    public Money m_money;

    private bool _displayState;
    private string _localizationKey;
    private string _localizationReplaceKey;

    public void SetLocalizationKey(string p_localizationKey, string p_localizationReplaceKey) {
        _localizationKey = p_localizationKey;
        _localizationReplaceKey = p_localizationReplaceKey;

        if (m_money != null) {
            // The redraw passes the stored display state but no `p_hideBackground`, so that
            // argument falls back to `false` and the background is enabled again.
            UpdateWith (m_money, _displayState);
        }
    }

    public void UpdateWith(Money p_money, bool p_displayState = false, bool p_hideBackground = false) {
        m_money = p_money;
        _displayState = p_displayState;     

        // The template is used only when both keys are set, and every occurrence of the replace
        // key becomes the formatted value.
        if (_localizationKey != null && _localizationReplaceKey != null) {
            string s = LanguageManager.GetStringForKey(_localizationKey).Replace(_localizationReplaceKey, p_money.FormattedValue);
            m_priceLabel.text = s;
        }
        else {
            m_priceLabel.text = p_money.FormattedValue;
        }

        // A negative amount is red with a black outline, whatever the display state.
        if (p_money.m_value < 0) {
            if (m_outline != null) 
                m_outline.effectColor = Color.black;
            m_priceLabel.color = Color.red;
        }
        else {
            if (m_outline != null) 
                m_outline.effectColor = Color.clear;
            m_priceLabel.color = Color.white;
            // In display-state mode, an unaffordable non-negative price turns red.
            if (_displayState && !Session.UserCurrent.Bank.Has(p_money)) {
                m_priceLabel.color = Color.red;
            }
        }

        Sprite moneyIconSprite = Money.Icon (p_money.m_currency);
        // If no sprite exists for the currency, the previous icon is kept.
        if (moneyIconSprite != null) {
            m_moneyIcon.sprite = moneyIconSprite;
        }

        if (m_Background != null) {
            m_Background.enabled = !p_hideBackground;
        }
    }
}
