using System.Collections.Generic;

/// <summary>
/// The user's units: one stock per unit type, heroes and troops alike. Units placed in an army
/// stay in the stock; "available" counts leave out those the army already uses.
/// </summary>
public class Roster
{
    private List<UnitStock> _stocks = new List<UnitStock>();

    public List<UnitStock> Stocks
    {
        get { return _stocks; }
    }

    /// <summary>
    /// The current user's stock of a unit type, or null when the user has none.
    /// </summary>
    public static UnitStock GetStock(UnitData p_unit)
    {
        return Session.UserCurrent.UnitRoster.Stock(p_unit);
    }

    /// <summary>
    /// Whether the current user can put this unit in the squad being edited. On success a hero
    /// gives None and a troop gives OK (HeroChoice and TroopChoice test those); a troop whose
    /// available count cannot fill the squad gives CampTooSmall.
    /// </summary>
    public static RosterError HasUnit(UnitData p_unit)
    {
        Roster roster = Session.UserCurrent.UnitRoster;
        if (roster.Stock(p_unit) == null)
        {
            return RosterError.NoCamp;
        }

        Army army = Session.UserArmy;
        int available = roster.NumberOfUnit(p_unit, true, army != null ? army.m_map : null);
        if (available <= 0)
        {
            return RosterError.AllUnitsUsed;
        }

        if (p_unit.m_isHero)
        {
            return RosterError.None;
        }

        Squad squad = EditSquadSystem.SquadEdited;
        if (squad != null && squad.m_hero != null && available < Squad.MaxNumberOfUnit(squad.m_hero, p_unit))
        {
            return RosterError.CampTooSmall;
        }
        return RosterError.OK;
    }

    private UnitStock Stock(UnitData p_unit)
    {
        return _stocks.Find(s => s.UnitData == p_unit);
    }

    public List<UnitStock> Heroes()
    {
        return _stocks.FindAll(s => s.UnitData.m_isHero);
    }

    /// <summary>
    /// Units of this type in stock. With p_available, the units used by the army of p_map (the
    /// active army when p_map is null) are left out.
    /// </summary>
    public int NumberOfUnit(UnitData p_unit, bool p_available = false, Map p_map = null)
    {
        UnitStock stock = Stock(p_unit);
        int number = stock != null ? stock.Number : 0;

        if (p_available && p_unit != null)
        {
            Army army = Session.UserCurrent.ActiveArmy;
            if (p_map != null)
            {
                army = Session.UserArmy;
                if (army == null || army.m_map != p_map)
                {
                    army = Session.UserCurrent.GetPlan(p_map.m_nameKey, Session.UserCurrent.IndexPlan(p_map));
                }
            }

            if (army != null)
            {
                number -= army.NumberOfUnit(p_unit.m_nameKey);
            }
        }

        return number < 0 ? 0 : number;
    }

    /// <summary>
    /// Replaces the stock of this unit type (in place, keeping the order) or adds it.
    /// </summary>
    public void SetStock(UnitData p_unit, int p_number, int p_newUnitAt = -1)
    {
        UnitStock stock = new UnitStock(p_unit, p_number, p_newUnitAt);
        int index = _stocks.FindIndex(s => s.UnitData == p_unit);
        if (index >= 0)
        {
            _stocks[index] = stock;
        }
        else
        {
            _stocks.Add(stock);
        }
    }

    public void RefillStock(UnitData p_unit, int p_quantity)
    {
        UnitStock stock = Stock(p_unit);
        if (stock != null)
        {
            stock.SetNumber(stock.Number + p_quantity);
        }
        else
        {
            SetStock(p_unit, p_quantity);
        }
    }

    public void ClearHeroes()
    {
        _stocks.RemoveAll(s => s.UnitData.m_isHero);
    }

    public void ClearTroops()
    {
        _stocks.RemoveAll(s => !s.UnitData.m_isHero);
    }
}
