/// <summary>
/// Whether a unit can be had.
/// </summary>
public enum Availability
{
    No,
    Yes,
    // Older names of Yes that the shop and unlock checks still read.
    Available = Yes,
    LockedButAvailable = Yes,
    ComingSoon
}
