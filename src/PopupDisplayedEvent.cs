/// <summary>
/// Payload-free notification that PopupSystem publishes after showing or closing popups.
/// </summary>
public class PopupDisplayedEvent  
{

}
