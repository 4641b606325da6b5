/// <summary>
/// Effect kinds.
/// </summary>
public enum EffectType
{
    Indirect
}
