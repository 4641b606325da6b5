/// <summary>
/// Holds one amount, set at construction, in m_amount.
/// </summary>
public class FakeCollectEvent
{
    public int m_amount;

    public FakeCollectEvent(int p_amount) { m_amount= p_amount;}
}
