/// <summary>
/// Kind of battle; sent to and read from the server by name.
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
    Player,
    Practice,
    Raid
}
