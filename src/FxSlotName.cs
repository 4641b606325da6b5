/// <summary>
/// Attachment points on unit models.
/// </summary>
public enum FxSlotName
{
    Root,
    Chest,
    Head,
    Custom4
}
