/*
 * Handles the "getcameras" request by asking ChannelStatusProvider for the status of each
 * configured channel and returning the list wrapped in a CameraListResponse as JSON.
 */
using System.Net;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;

[RawRequestProcessorRegInfo(RequestName = "getcameras", NeedAuth = false, RequestProcessorType = typeof(CamerasProcessor))]
class CamerasProcessor : DortevikRequestProcessorBase
{
    private readonly ChannelStatusProvider _camerasProvider;

    public CamerasProcessor(ISingleServerConfigReader configReader,
        IRtChannelsProvider rtChannelsProvider,
        IServerSettingsCache serverSettingsCache,
        ILicenseParametersReader licenseParametersReader) : base(serverSettingsCache, licenseParametersReader)
    {
        _camerasProvider = new ChannelStatusProvider(configReader, rtChannelsProvider);
    }

    protected override void HandleRequest()
    {
        // Statuses are built from the server config and the real-time channels passed to the
        // constructor, and are read fresh on each request.
        var cameras = _camerasProvider.GetChannelStatuses();

        var camerRespone = new CameraListResponse
        {
            Cameras = cameras
        };

        SendResponse(camerRespone, HttpStatusCode.OK);
    }
}
