/// <summary>
/// End status of a scenario.
/// </summary>
public enum ScenarioStatus
{
    PENDING
}
