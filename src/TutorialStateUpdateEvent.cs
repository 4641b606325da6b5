/// <summary>
/// Published when the user's tutorial state changes.
/// </summary>
public class TutorialStateUpdateEvent
{
    public TutorialStateUpdateEvent()
    {
    }
}
