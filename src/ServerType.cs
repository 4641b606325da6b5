/// <summary>
/// Server environment; saved by name in serv.dat. Undefined until the client call sets it.
/// </summary>
public enum ServerType
{
    Undefined,
    Dev,
    Staging,
    Prod
}
