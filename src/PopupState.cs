/// <summary>
/// Open or close phase of a popup.
/// </summary>
public enum PopupState
{
    Closed,
    Opening,
    Open,
    Closing
}
