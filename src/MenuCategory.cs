/// <summary>
/// Menu groups a popup hides. Flags: held by [EnumFlags] fields, 0 is none.
/// </summary>
[System.Flags]
public enum MenuCategory
{
    FreemiumBars = 1 << 0
}
