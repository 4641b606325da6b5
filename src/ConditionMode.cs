/// <summary>
/// How the conditions of a step combine.
/// </summary>
public enum ConditionMode
{
    All,
    Any
}
