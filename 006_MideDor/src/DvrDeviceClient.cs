/// <summary>
/// 006 Compro.cs's DvrPlugin makes one for its camera service. The DVR's client on the channel's address
/// and login; its callers only make it, so it only keeps them.
/// </summary>
public class DvrDeviceClient
{
    private readonly string _address;
    private readonly string _login;
    private readonly string _password;
    private readonly bool _isIpv6Enabled;

    public DvrDeviceClient(string address, string login, string password, bool isIpv6Enabled)
    {
        _address = address;
        _login = login;
        _password = password;
        _isIpv6Enabled = isIpv6Enabled;
    }
}
