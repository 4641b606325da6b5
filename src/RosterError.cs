/// <summary>
/// Result of a roster check when choosing units.
/// </summary>
[System.Flags]
public enum RosterError
{
    None = 0,
    OK = 0,
    NoCamp = 1,
    CampTooSmall = 2,
    AllUnitsUsed = 4
}
