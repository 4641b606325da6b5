/// <summary>
/// Fade direction.
/// </summary>
public enum FadeMode
{
    In,
    Out
}
