// Stand-in for the client of the outside push gateway service (which carries the server's push notifications
// to the mobile clients): no gateway runs here; the client keeps the server's last common configuration and
// is ready once mobile push is enabled in the server's gateway settings and a configuration has come.
using Gardalor.Config;

public class GatewayClient : IGatewayClient
{
    private readonly object _syncRoot = new object();
    private readonly GatewaySettings _settings;
    private CommonConfig _config;

    public GatewayClient(GatewaySettings settings, IGatewayCredentials credentials)
    {
        _settings = settings;
    }

    public bool IsReady()
    {
        lock (_syncRoot)
            return _settings != null && _settings.IsMobilePushEnabled && _config != null;
    }

    public void NotifyConfigChanged(CommonConfig config)
    {
        lock (_syncRoot)
            _config = config;
    }
}
