/// <summary>
/// Prop categories.
/// </summary>
public enum PropsCategory
{
}
