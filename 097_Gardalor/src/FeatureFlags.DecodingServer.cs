/// <summary>
/// The decoding server's flag: like the other flags of this edition it is off, so the server is not disabled.
/// </summary>
public partial class FeatureFlags
{
    public static bool IsDecodingServerDisabled()
    {
        return false;
    }
}
