/// <summary>
/// Where a unit is relative to its turtle.
/// </summary>
public enum BoardingState
{
    Coming,
    Boarding,
    OnBoard,
    Landing,
    OnLand
}
