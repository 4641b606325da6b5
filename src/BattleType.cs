/// <summary>
/// Kind of battle; sent to and read from the server by name. Player is the older name of RaidPVP.
/// </summary>
public enum BattleType
{
    Campaign,
    ConquestPVE,
    ConquestPVP,
    RaidPVE,
    RaidPVP,
    PVE,
    PVEPassive,
    Practice,
    Raid,
    Player = RaidPVP
}
