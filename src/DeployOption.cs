/// <summary>
/// Deploy options of an order; stored by name in orders.
/// </summary>
public enum DeployOption
{
}
