/// <summary>
/// Range of a ranged attack; None for units that fight only in close combat.
/// </summary>
public enum AttackRangedType
{
    None,
    Short,
    Long
}
