/// <summary>
/// Side holding an objective; stored by name in replays.
/// </summary>
public enum ObjectiveOwner
{
    PlayerActive,
    PlayerPassive
}
