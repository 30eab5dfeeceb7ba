/*
 * Handles the "getarchiveurl" request by returning, as JSON, an RTSP link to one camera's archive
 * stream, built by RtspUrlService from the camera id and the host the client used.
 */
using System.Net;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(RequestName = "getarchiveurl", NeedAuth = false, RequestProcessorType = typeof(ArchiveUrlProcessor))]
class ArchiveUrlProcessor : DortevikRequestProcessorBase
{
    private readonly RtspUrlService rtspUrlService;

    public ArchiveUrlProcessor(IChannelsConfigReader channelsConfigReader,
        IServerSettingsCache serverSettingsReader,
        ILicenseParametersReader licenseParametersReader) : base(serverSettingsReader, licenseParametersReader)
    {
        this.rtspUrlService = new RtspUrlService(channelsConfigReader, serverSettingsReader);
    }

    protected override void HandleRequest()
    {
        var channelId = ReadCameraId();
        // The host from the request URL is passed on, so the returned link points at the address
        // the client reached this server through.
        var address = GetRequest().GetUrl().Host;
        
        var res = new CameraStreamInfo();
        // The true argument is the only difference from the "getliveurl" processor, which passes
        // false.
        res.RtspUrl = rtspUrlService.GetRtspUrl(address, channelId, true);
        
        SendResponse(res, HttpStatusCode.OK);
    }
}
