/// <summary>
/// Reports fixed product identity through IProductInfo, namely edition, product version, protocol
/// version and schema version; every getter returns a constant, so values change only by editing
/// this code.
/// </summary>
public class ProductInfo :
    Gardalor.IService,
    IProductInfo
{
    /// <summary>
    /// Продукт.
    /// </summary>
    public string Edition
    {
        get
        {
            return "Ultra";
        }
    }

    /// <summary>
    /// Номер версии.
    /// </summary>
    public string ProductVersion
    {
        get
        {
            return "1.1.61";
        }
    }

    public string ProtocolVersion
    {
        get
        {
            return "2.1";
        }
    }

    /// <summary>
    /// Schema version is an integer, unlike the three string properties above.
    /// </summary>
    public int SchemaVersion
    {
        get
        {
            return 1;
        }
    }
}
