/// <summary>
/// Side of a squad, group or unit. Passive is 0 and Active 1: a passive PVE stage loads its army as
/// (TeamPlayer)1, the active side (ActionSystemScene, Session.StartPVEPassive). Older names of the same
/// sides share their values.
/// </summary>
public enum TeamPlayer
{
    Passive = 0,
    Active = 1,
    None = 2,
    Player = 3,
    TeamFriend = 4,
    Hero = 5,
    Enemy = Passive,
    OpponentPassive = Passive,
    Attack = Active,
    Defense = Passive
}
