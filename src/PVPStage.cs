/*
 * Describes a raid against another player for the IBattle interface. The owner name serves as both
 * name and opponent name and can be replaced with SetName, the map name comes from the session's
 * current map, and the battle type is always RaidPVP.
 */
using EVDENIX.Unity;
using UnityEngine;

public class PVPStage : IBattle
{
    public int m_location;
    public string m_id;
    private string _name;

    private BattleReward _reward;
    private Price _battleTax;

    public PVPStage(int p_location, string p_ownerName, string p_id, BattleReward p_reward, Price p_battleTax = null)
    {
        m_location = p_location;
        m_id = p_id;
        _name = p_ownerName;

        _reward = p_reward;
        _battleTax = p_battleTax;
    }

    // IBattle
    public Price GetBattleTax()
    {
        // A missing tax is created once here and kept, so callers never get null.
        if (_battleTax == null)
            _battleTax = new Price();

        return _battleTax;
    }

    public int LocationIndex { get { return m_location; } }

    public string GetOpponentName()
    {
        return _name;
    }

    public string GetMapName()
    {
        return EVDENIX.Unity.LanguageManager.GetStringForKey(Session.MapCurrent.m_nameKey);
    }

    public string GetName()
    {
        return _name;
    }

    public void SetName(string p_name)
    {
        _name = p_name;
    }

    public BattleReward GetReward()
    {
        return _reward;
    }

    public BattleType GetBattleType()
    {
        return BattleType.RaidPVP;
    }
}
