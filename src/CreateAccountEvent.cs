/// <summary>
/// Published when a new account has been created.
/// </summary>
public class CreateAccountEvent
{
    public CreateAccountEvent()
    {
    }
}
