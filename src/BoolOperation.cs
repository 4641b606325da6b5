/// <summary>
/// How a bool is written into a sequence context variable.
/// </summary>
public enum BoolOperation
{
    Yes,
    No,
    Inverse
}
