/// <summary>
/// Where a defense log was opened from.
/// </summary>
public enum DefenseLogOrigin
{
    List,
    Map,
    Popup,
    Again
}
