/*
 * Registers the "channelstatus" request processor, which needs authentication but no license. Its
 * constructor only passes the platform services, the server settings cache and the video server
 * provider to the base class, which does all the work.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.Requests;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.Config.ConfigEntities;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(NeedAuth = true, NeedLicense = false, RequestName = "channelstatus",
    RequestProcessorType = typeof (ChannelStatusRequestProcessor))]
class ChannelStatusRequestProcessor : RawRequestProcessorBase
{
    public ChannelStatusRequestProcessor(PlatformServicesProvider platformServicesProvider,
        IServerSettingsCache serverSettingsCache, IVideoServerProvider videoServerProvider)
        : base(platformServicesProvider, serverSettingsCache,  videoServerProvider)
    { }
}
