/// <summary>
/// Campaign side of the world map: set when a won campaign battle opened the next stage, so the
/// world map opens with the cloud animation.
/// </summary>
public static class WorldmapCampaign
{
	public static bool CloudAnimation { get; set; }
}
