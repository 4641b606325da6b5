using EVDENIX.Unity;

/// <summary>
/// A league outpost on the world map, as the server sends it (league_get). Timestamps of -1 mean
/// "not set". Attacking it is a conquest battle: PVP when another player holds it, PVE otherwise.
/// </summary>
public class Outpost : IBattle
{
    private string _nameKey;
    private OutpostOwner _owner;
    private string _ownerName;
    private string _attackedBy;
    private int _protectedUntil;
    private int _cannotAttackUntil;
    private int _lastHarvestAt;
    private Price _battleTax;
    private OutpostData _data;
    private Mine _mine;
    private bool _mineMade;

    public PVEStageData PVEData { get; set; }

    /// <summary>
    /// One-shot flags cleared by OpenOutpost once played. ShieldAnimation is raised when the outpost
    /// has just become the user's.
    /// </summary>
    public bool ShieldAnimation { get; set; }
    public bool LeaguePointAnimation { get; set; }

    public Outpost(string p_nameKey, bool p_controlledByMe, string p_ownerName, string p_attackedBy,
        int p_protectedUntil, int p_cannotAttackUntil, int p_capturedAt, int p_lastHarvestAt, Price p_battleTax = null)
    {
        _nameKey = p_nameKey;
        _ownerName = p_ownerName;
        if (p_controlledByMe)
        {
            _owner = OutpostOwner.Me;
        }
        else if (!string.IsNullOrEmpty(p_ownerName))
        {
            _owner = OutpostOwner.OtherPlayer;
        }
        else
        {
            _owner = OutpostOwner.Environment;
        }
        _attackedBy = p_attackedBy;
        _protectedUntil = p_protectedUntil;
        _cannotAttackUntil = p_cannotAttackUntil;
        _lastHarvestAt = p_lastHarvestAt;
        _battleTax = p_battleTax;

        // The parsers build the new list while the previous one is still in StagesContainer.
        Outpost previous = StagesContainer.Outposts.Find(o => o._nameKey == p_nameKey);
        ShieldAnimation = previous != null && previous._owner != OutpostOwner.Me && _owner == OutpostOwner.Me;
    }

    public OutpostData Data
    {
        get
        {
            if (_data == null)
            {
                _data = Session.Data.m_outposts.Find(o => o.m_mapNameKey == _nameKey || (o.m_map != null && o.m_map.m_nameKey == _nameKey));
            }
            return _data;
        }
    }

    /// <summary>
    /// The outpost's mine for the current league (the first league of its data when there is no
    /// league yet), or null when its data has none. Made once, since it keeps its production.
    /// </summary>
    public Mine Mine
    {
        get
        {
            if (!_mineMade && Data != null && Data.m_mineData != null && Data.m_mineData.Count > 0)
            {
                _mineMade = true;
                string leagueNameKey = Data.m_mineData[0].m_leagueNameKey;
                if (Session.LeagueCurrent != null && Session.LeagueCurrent.Data != null)
                {
                    leagueNameKey = Session.LeagueCurrent.Data.m_name;
                }
                _mine = Data.GetMine(leagueNameKey, _lastHarvestAt, _nameKey);
            }
            return _mine;
        }
    }

    public OutpostOwner Owner
    {
        get { return _owner; }
    }

    public string OwnerName
    {
        get
        {
            if (_owner == OutpostOwner.Me && string.IsNullOrEmpty(_ownerName))
            {
                return Session.UserCurrent.NickName;
            }
            if (_owner == OutpostOwner.Environment && string.IsNullOrEmpty(_ownerName))
            {
                return LanguageManager.GetStringForKey("outpost.skulls");
            }
            return _ownerName;
        }
    }

    /// <summary>
    /// Seconds of protection left, 0 when unprotected.
    /// </summary>
    public double Shield
    {
        get
        {
            double left = _protectedUntil - Utils.TimestampDouble(true);
            return left > 0.0 ? left : 0.0;
        }
    }

    public bool UnderAttack
    {
        get { return !string.IsNullOrEmpty(_attackedBy); }
    }

    public bool CanAttack
    {
        get
        {
            return _owner != OutpostOwner.Me && Shield <= 0.0 && _cannotAttackUntil <= Utils.Timestamp(true);
        }
    }

    // IBattle
    public int LocationIndex
    {
        get { return Data != null ? Data.m_location : -1; }
    }

    public Price GetBattleTax()
    {
        if (_battleTax == null)
            _battleTax = new Price();

        return _battleTax;
    }

    public BattleReward GetReward()
    {
        return ConquestRewardContent.Reward(GetBattleType() == BattleType.ConquestPVE);
    }

    public BattleType GetBattleType()
    {
        return _owner == OutpostOwner.OtherPlayer ? BattleType.ConquestPVP : BattleType.ConquestPVE;
    }

    public string GetName()
    {
        return OwnerName;
    }

    public void SetName(string p_name)
    {
        _ownerName = p_name;
    }

    public string GetOpponentName()
    {
        return OwnerName;
    }

    public string GetMapName()
    {
        return LanguageManager.GetStringForKey(_nameKey);
    }
}
