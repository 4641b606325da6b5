/// <summary>
/// Log-in state of the user.
/// </summary>
public enum LoginStatus
{
    CurrentlyLogin,
    IsLogged
}
