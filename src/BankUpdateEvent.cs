/// <summary>
/// Published when the amount of a currency in the user's bank changes.
/// </summary>
public class BankUpdateEvent
{
    public CurrencyType m_currency;

    public BankUpdateEvent(CurrencyType p_currency)
    {
        m_currency = p_currency;
    }
}
