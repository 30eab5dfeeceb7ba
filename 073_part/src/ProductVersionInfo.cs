/// <summary>
/// Returns constant version data (build label, product and protocol version strings, and schema
/// revision) hard-coded in getters, so changing any value needs a rebuild.
/// </summary>
public class ProductVersionInfo : Gardalor.IService, IVersionInfo
{
    public string BuildLabel
    {
        get { return ""; }
    }

    public string ProductVersion
    {
        get { return "2.2.61"; }
    }

    public string ProtocolVersion
    {
        get { return "1.12"; }
    }

    public int SchemaRevision
    {
        get { return 1; }
    }
}
