/// <summary>
/// Where an fx starts.
/// </summary>
public enum FxOrigin
{
    Target
}
