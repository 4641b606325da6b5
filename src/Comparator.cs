/// <summary>
/// Comparison used by sequence conditions.
/// </summary>
public enum Comparator
{
    Equal,
    Unequal,
    Greater,
    GreaterOrEqual,
    Less,
    LessOrEqual
}
