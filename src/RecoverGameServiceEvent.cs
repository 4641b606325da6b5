/// <summary>
/// Published when the account linked to the game service is to be recovered.
/// </summary>
public class RecoverGameServiceEvent
{
    public RecoverGameServiceEvent()
    {
    }
}
