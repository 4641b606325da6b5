/// <summary>
/// How squads reach the battlefield.
/// </summary>
public enum LandingType
{
    NormalLanding,
    DirectLanding,
    Scouting,
    TutoScouting,
    Retreating
}
