/// <summary>
/// Squad bonuses; read from squad metadata by name.
/// </summary>
public enum BonusType
{
    Meteor,
    IceTrap,
    Teleporter,
    Trap,
    Bird
}
