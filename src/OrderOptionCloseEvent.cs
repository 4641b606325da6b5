/// <summary>
/// Empty notification published by OrderOptionSystem.Close when the order popup starts closing.
/// </summary>
public class OrderOptionCloseEvent
{
}
