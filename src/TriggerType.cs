/// <summary>
/// What starts an order; stored by name in orders.
/// </summary>
public enum TriggerType
{
    OnTimer,
    OnDetector
}
