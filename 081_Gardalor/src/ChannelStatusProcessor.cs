/*
 * Registers ChannelStatusProcessor for the "channelstatus" request with NeedAuth set; the class
 * only passes the platform, settings cache and video server providers to RawRequestProcessorBase
 * and adds no logic of its own.
 */
using Gardalor.Config.ConfigProviding;
using Gardalor.ClientServer;

[RawRequestProcessorRegInfo(RequestName = "channelstatus", RequestProcessorType = typeof(ChannelStatusProcessor), NeedAuth = true)]
class ChannelStatusProcessor : RawRequestProcessorBase
{
    public ChannelStatusProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache, VideoServerProvider videoServerProvider)
    : base(platformServicesProvider, serverSettingsCache, videoServerProvider)
    {
    }
}
