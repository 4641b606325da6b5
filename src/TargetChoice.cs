/// <summary>
/// Whom a custom sequence method targets.
/// </summary>
public enum TargetChoice
{
    Me,
    MyGroup,
    MyHero,
    MyTargetedGroup,
    MyTargetedUnit,
    Custom
}
