/// <summary>
/// Kind of spot in the camp.
/// </summary>
public enum CampSpotType
{
    Normal,
    Building,
    Training
}
