/// <summary>
/// Targeting modes of a unit (UnitTargeting.TargetingMode holds one as int).
/// </summary>
public enum UnitMode
{
    Base,
    Attacking
}
