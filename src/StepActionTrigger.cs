/// <summary>
/// When a scenario step action runs.
/// </summary>
public enum StepActionTrigger
{
    OnEnter,
    OnExit,
    OnUpdate,
    OnTime,
    OnEvent
}
