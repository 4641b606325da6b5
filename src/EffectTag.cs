/// <summary>
/// Effect tags; recorded in replays as int (CommandUnitLife).
/// </summary>
public enum EffectTag
{
    Normal
}
