/// <summary>
/// Where an fx goes.
/// </summary>
public enum FxDestination
{
    Position
}
