/// <summary>
/// How an fx follows its source and destination.
/// </summary>
public enum FxParentMode
{
    Move,
    Tube,
    Thunder
}
