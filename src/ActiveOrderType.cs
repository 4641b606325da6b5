/// <summary>
/// Kind of active order.
/// </summary>
public enum ActiveOrderType
{
    Normal,
    Fireball,
    Spike,
    Teleport
}
