/// <summary>
/// Unit and group states. Flags: Unit and Group combine and test them with | and &.
/// </summary>
[System.Flags]
public enum UnitFlag
{
    None = 0,
    Dead = 1 << 0,
    KnockedDown = 1 << 1,
    Frozen = 1 << 2,
    Rooted = 1 << 3,
    Invisibility = 1 << 4,
    CanDetectInvisibility = 1 << 5,
    Invoke = 1 << 6,
    Mounted = 1 << 7,
    OnTurtle = 1 << 8,
    Training = 1 << 9,
    TrainingEnd = 1 << 10,
    Teleporting = 1 << 11,
    AlwaysAggressive = 1 << 12,
    AttackRangeDisabled = 1 << 13,
    DeathDefeatDisabled = 1 << 14,
    ImmuneToTerrain = 1 << 15,
    UnableToCapture = 1 << 16
}
