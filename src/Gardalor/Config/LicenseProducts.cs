namespace Gardalor.Config
{
    /// <summary>
    /// The product a licence is issued for. The camera-limited products (Crocus, Eglet, OnvifALL,
    /// OnvifBase) run with one camera brand plug-in only; the server's tables use them by these numbers.
    /// </summary>
    public enum ProductTypes
    {
        Brirarel = 2,
        Crocus = 3,
        Eglet = 4,
        OnvifALL = 5,
        OnvifBase = 6
    }

    /// <summary>
    /// The edition a licence grants; None when the key names no edition.
    /// </summary>
    public enum ProductEditions
    {
        None = 0,
        TechnoPark,
        StorageFixedPriceEdition
    }
}
