/// <summary>
/// Who owns an outpost; Environment is the neutral owner.
/// </summary>
public enum OutpostOwner
{
    Me,
    OtherPlayer,
    Environment
}
