namespace Unity.EVDENIX
{
    /// <summary>
    /// Published when a store purchase has been validated: the transaction and the pack bought.
    /// </summary>
    public class InAppBuyEvent
    {
        public string m_transactionID;
        public string m_name;
        public int m_itemAmount;
        public double m_revenue;
        public double m_tax;
        public double m_shipping;
        public string m_affiliation;
        public string m_currencyCode;
    }
}
