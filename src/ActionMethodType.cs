/// <summary>
/// Kinds of sequence action methods.
/// </summary>
public enum ActionMethodType
{
    ConditionMethod,
    EffectMethod,
    TargetMethod
}
