/// <summary>
/// Who drives a group move.
/// </summary>
public enum MoveType
{
    None,
    Player,
    Squad,
    AI
}
