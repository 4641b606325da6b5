/// <summary>
/// Describes a PVE battle for the IBattle interface, identified by a stage name key. Data searches
/// StagesContainer.PVEData for the first entry whose m_name matches and caches it; while nothing
/// matches it stays null and is searched again on each access. The constructor turns a null tax
/// into an empty Price and, only when matching data exists, replaces a null reward with one built
/// from Session.Data.m_tutorialFakeReward. Name and map name both localize the stage key, the
/// opponent name is a fixed localized key, SetName does nothing, and the battle type follows
/// Data.m_PVEPassive.
/// </summary>
public class PVEStage : IBattle
{
    public int m_location;
    public string m_pveNameKey;

    private BattleReward _reward;
    private Price _battleTax;
    private PVEStageData _data;

    // Constructor
    public PVEStage(int p_location, string p_pveNameKey, BattleReward p_reward = null, Price p_battleTax = null)
    {
        m_location = p_location;
        m_pveNameKey = p_pveNameKey;

        _reward = p_reward;
        _battleTax = p_battleTax;

        if (_battleTax == null)
            _battleTax = new Price();

        if (_reward == null && Data != null)
            _reward = new BattleReward(Session.Data.m_tutorialFakeReward);
    }

    // PROPERTIES
    public PVEStageData Data
    {
        get
        {
            if (_data == null)
            {
                for (int i = 0; i < StagesContainer.PVEData.Count; i++)
                {
                    PVEStageData data = StagesContainer.PVEData[i];
                    if (data.m_name == m_pveNameKey)
                    {
                        _data = data;
                        break;
                    }
                }
            }

            return _data;
        }
    }

    public Price GetBattleTax()
    {
        if (_battleTax == null)
            _battleTax = new Price();

        return _battleTax;
    }

    public int LocationIndex { get { return m_location; } }

    public string GetName()
    {
        return EVDENIX.Unity.LanguageManager.GetStringForKey(m_pveNameKey);
    }

    public void SetName(string p_name)
    {
    }

    public BattleReward GetReward()
    {
        return _reward;
    }

    public string GetOpponentName()
    {
        return EVDENIX.Unity.LanguageManager.GetStringForKey("outpost.skulls");
    }

    public BattleType GetBattleType()
    {
        if (Data.m_PVEPassive)
        {
            return BattleType.PVEPassive;
        }

        return BattleType.RaidPVE;
    }

    public string GetMapName()
    {
        return EVDENIX.Unity.LanguageManager.GetStringForKey(m_pveNameKey);
    }
}
