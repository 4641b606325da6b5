/// <summary>
/// What the missing resources were for.
/// </summary>
public enum MissingResourcesType
{
    Battle,
    Building,
    Unit
}
