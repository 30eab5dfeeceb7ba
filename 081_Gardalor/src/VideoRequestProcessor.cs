/*
 * Registers the authenticated "video" request, with no license requirement, to a processor that
 * adds nothing to RawRequestProcessorBase and passes its three services straight through.
 */
using Gardalor.ClientServer;
using Gardalor.Config.ConfigProviding;
using Gardalor;

[RawRequestProcessorRegInfo(NeedAuth = true, NeedLicense = false, RequestName = "video", RequestProcessorType = typeof(VideoRequestProcessor))]
internal class VideoRequestProcessor : RawRequestProcessorBase
{
    public VideoRequestProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache,
        VideoServerProvider videoServerProvider) :
            base(platformServicesProvider, serverSettingsCache, videoServerProvider) { }
}
