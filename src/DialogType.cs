/// <summary>
/// Side of a dialog box.
/// </summary>
public enum DialogType
{
    Left,
    Right
}
