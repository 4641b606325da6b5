/// <summary>
/// Currencies. Money keys are these names; Price reads values 0 to 3 (Premium, Freemium1..3) and
/// OpenCamp walks 0 up to Water, so Water stays last.
/// </summary>
public enum CurrencyType
{
    Premium,
    Freemium1,
    Freemium2,
    Freemium3,
    Freemium,
    Water
}
