/// <summary>
/// Damage kinds.
/// </summary>
public enum DamageType
{
    Physical
}
