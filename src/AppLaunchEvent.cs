/// <summary>
/// Empty class with no members and no behaviour of its own.
/// </summary>
public class AppLaunchEvent
{
}
