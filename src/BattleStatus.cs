/// <summary>
/// State of the current battle and its outcome; stored by name in battle results.
/// </summary>
public enum BattleStatus
{
    None,
    NoBattle,
    NotStarted,
    WaitingLanding,
    WaitingBattleStart,
    Running,
    InBattle,
    ActiveWin,
    ActiveLose,
    PassiveLose
}
