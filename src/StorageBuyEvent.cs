// Building event
public class StorageBuyEvent
{
}
