/// <summary>
/// Map environments.
/// </summary>
public enum EnvironmentType
{
    Forest
}
