using System;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

/// <summary>
/// The analytics servers' balancer: of the servers the configuration names analytics servers (SecServer.VideoAnalyticsServer)
/// a camera goes to the one its bindings name (ChannelBindings.VideoAnalyticsServerId), else to the one analysing the
/// fewest cameras.
/// </summary>
public class RemoteVideoAnalyticsServerProvider
{
    private readonly ICommonConfigReader _commonConfigReader;

    public RemoteVideoAnalyticsServerProvider(ICommonConfigReader commonConfigReader)
    {
        _commonConfigReader = commonConfigReader;
    }

    /// <summary>A user of the configuration may have the camera analysed when an analytics server is there to take it.</summary>
    public Task<bool> TryAuthorizeAsync(AnalyticsServerRequest request, AuthInfo authInfo)
    {
        var config = _commonConfigReader.GetCommonConfig();
        return Task.FromResult(authInfo != null && config.IsCorrectAuthInfo(authInfo) && ChooseServer(config, request.CameraId) != null);
    }

    /// <summary>Where the analytics server chosen for the channel answers (the connectors' web socket).</summary>
    public Task<ServerUrls> GetVideoAnalyticsServerUrlsAsync(SecChannel secChannel, AuthInfo authInfo)
    {
        var server = ChooseServer(_commonConfigReader.GetCommonConfig(), secChannel.Id);
        if (server == null)
            throw new Exception($"No analytics server in the configuration for the camera {secChannel.Name}.");
        return Task.FromResult(server.GetServerUrls(NetworkProtocolProvider.GetNetworkProtocol()));
    }

    private static SecServer ChooseServer(CommonConfig config, Guid cameraId)
    {
        var servers = config.Servers.Where(server => server.IsVideoAnalyticsServer()).ToList();
        ChannelBindings bindings;
        if (config.ChannelsBindings.TryGetValue(cameraId, out bindings))
        {
            var bound = servers.FirstOrDefault(server => server.Id == bindings.VideoAnalyticsServerId);
            if (bound != null)
                return bound;
        }
        return servers.OrderBy(server => config.ChannelsBindings.Values.Count(b => b.VideoAnalyticsServerId == server.Id)).FirstOrDefault();
    }
}
