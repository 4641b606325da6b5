/// <summary>
/// Order in which input controllers get events: InputSystem walks priorities 6 down to 0.
/// </summary>
public enum InputPriority
{
    Lowest,
    Normal,
    High
}
