/*
 * Returns constant version data: product and API versions as dotted strings, revision as an
 * integer.
 */
using Gardalor;

public class VersionInfo : IService, IVersionInfo
{
    public string BuildLabel()
    {
        return "";
    }

    public string ProductVersion()
    {
        return "2.2.61";
    }

    public string ApiVersion()
    {
        return "1.12";
    }

    public int RevisionNumber()
    {
        return 1;
    }
}
