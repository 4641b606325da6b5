/*
 * Pairs a currency with an integer amount and gives that amount as a grouped display string. It
 * also maps each currency to an icon sprite through a cache that all instances share.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Money
{
    public CurrencyType m_currency;
    public int m_value;

    public Money(CurrencyType p_currency, int p_value)
    {
        m_currency = p_currency;
        m_value = p_value;
    }

    private static Dictionary<string, Sprite> _icons = new Dictionary<string, Sprite>();

    public string FormattedValue 
    {
        get { return EVDENIX.Unity.Utils.GroupNumberSeparated(m_value); }
    }

    public static Sprite Icon(CurrencyType p_currency)
    {
        // Freemium2, Freemium3 and Premium get their own sprite names; every other currency value
        // falls back to the freemium_1 sprite.
        string spriteName = "money.freemium_1";
        switch (p_currency)
        {
            case CurrencyType.Freemium2:
                spriteName = "money.freemium_2";
                break;
            case CurrencyType.Freemium3:
                spriteName = "money.freemium_3";
                break;
            case CurrencyType.Premium:
                spriteName = "money.premium";
                break;
        }
        Sprite lSprite = null;
        // Each sprite name is looked up in SpriteCollection once; later calls reuse the cached
        // result, even a null one.
        if (!_icons.TryGetValue(spriteName, out lSprite))
        {
            lSprite = SpriteCollection.Get(spriteName);
            _icons.Add(spriteName, lSprite);
        }

        return lSprite;
    }
}
