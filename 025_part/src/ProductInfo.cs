/// <summary>
/// Supplies product identity as hard-coded constants: name, dotted version, schema version and an
/// integer protocol revision. GetCurrent builds a new instance on every call rather than caching
/// one, and GetProductTypeName simply returns the ProductName result.
/// </summary>
public class ProductInfo : Gardalor.IService, IProductInfo
{
    #region Методы

        [System.Runtime.CompilerServices.SpecialName]
        public string ProductName()
        {
            return "Ultra";
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string ProductVersion()
        {
            return "1.3.404";
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string SchemaVersion()
        {
            return "2.1";
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int ProtocolRevision()
        {
            return 1;
        }
    #endregion

    public static ProductInfo GetCurrent() { return new ProductInfo(); }

    public string GetProductTypeName() { return ProductName(); }
}
