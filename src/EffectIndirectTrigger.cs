/// <summary>
/// When an indirect effect applies.
/// </summary>
public enum EffectIndirectTrigger
{
    EachTick,
    AtEnd,
    RaiseOnTrue
}
