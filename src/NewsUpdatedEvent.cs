/// <summary>
/// Reports the unread news count and whether the news popup should skip rebuilding.
/// </summary>
public class NewsUpdatedEvent
{
    public bool IgnorePopup;
    public int  UnreadNews;
}
