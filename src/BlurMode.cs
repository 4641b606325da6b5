/// <summary>
/// How the screen behind a popup is treated.
/// </summary>
public enum BlurMode
{
    Normal,
    NoBlur,
    NoBlurNoClosePopup,
    NoBlurPersistentLoud,
    Dark,
    InBattle
}
