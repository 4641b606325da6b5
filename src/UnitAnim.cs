/// <summary>
/// Unit animations; recorded in replays as int (CommandUnitAnimation).
/// </summary>
public enum UnitAnim
{
    Idle,
    Talk,
    Yell,
    AttackClose,
    AttackRange,
    Hurt,
    Die,
    Knocked,
    KnockedDown,
    GetUp,
    LieDown,
    SitDown,
    StandUp,
    WakeUp,
    Jump,
    Land,
    Frozen,
    Unfrozen,
    Invoke,
    TrainingPickArow,
    TrainingFireArow
}
