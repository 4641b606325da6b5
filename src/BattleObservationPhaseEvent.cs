/// <summary>
/// Empty class whose type alone marks the observation phase.
/// </summary>
public class BattleObservationPhaseEvent
{

}
