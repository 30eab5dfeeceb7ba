/// <summary>
/// Supplies fixed product identity values: edition, build and licensing version strings, and
/// integer schema version 1.
/// </summary>
public class ProductVersionInfo : Gardalor.IService, IProductInfo
{
    public string Edition { get { return "Ultra"; } }
    public string BuildVersion { get { return "1.3.404"; } }
    public string LicensingVersion { get { return "2.1"; } }
    public int SchemaVersion { get { return 1; } }
}
