/// <summary>
/// Whether a unit can be had.
/// </summary>
public enum Availability
{
    No,
    Yes,
    Available,
    LockedButAvailable,
    ComingSoon
}
