/// <summary>
/// How a prop reacts to an environment change.
/// </summary>
public enum PropsType
{
    Static,
    Dynamic,
    MaterialSwap
}
