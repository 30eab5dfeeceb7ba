/*
 * Handles the "getliveurl" request by returning, as JSON, an RTSP link to one camera's live
 * stream, built from the camera id and the host the client used to reach this server.
 */
using System.Net;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(RequestName = "getliveurl", NeedAuth = false, RequestProcessorType = typeof(LiveVideoRtspLinkRequestProcessor))]
class LiveVideoRtspLinkRequestProcessor : DortevikRequestProcessorBase
{
    private readonly RtspUrlService rtspUrlService;

    public LiveVideoRtspLinkRequestProcessor(IChannelsConfigReader channelsConfigReader,
        IServerSettingsCache serverSettingsReader,
        ILicenseParametersReader licenseParametersReader) : base(serverSettingsReader, licenseParametersReader)
    {
        this.rtspUrlService = new RtspUrlService(channelsConfigReader, serverSettingsReader);
    }

    protected override void HandleRequest()
    {
        var channelId = ReadCameraId();
        var address = GetRequest().GetUrl().Host;
        
        var res = new CameraStreamInfo();
        // The false argument is the only difference from the "getarchiveurl" processor, which
        // passes true.
        res.RtspUrl = rtspUrlService.GetRtspUrl(address, channelId, false);
        SendResponse(res, HttpStatusCode.OK);
    }
}
