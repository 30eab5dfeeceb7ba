using Gardalor.Config;

/// <summary>
/// The server's client of the gateway that carries its push notifications to the mobile clients: the server
/// asks it whether it is ready once the server has started, and hands it each new common configuration.
/// </summary>
public interface IGatewayClient
{
    bool IsReady();

    void NotifyConfigChanged(CommonConfig config);
}
