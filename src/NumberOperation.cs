/// <summary>
/// How a number is written into a sequence context variable.
/// </summary>
public enum NumberOperation
{
    New,
    Add,
    Multiply
}
