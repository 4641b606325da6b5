/// <summary>
/// Map area kinds.
/// </summary>
public enum MapAreaID
{
    Mud,
    Quicksand
}
