/// <summary>
/// Published when the player gives an active order in battle.
/// </summary>
public class ActiveOrderEvent
{
    public ActiveOrderEvent()
    {
    }
}
