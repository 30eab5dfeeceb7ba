/*
 * Registers the "flv" request, which needs authentication; all handling comes from
 * RawRequestProcessorBase, which receives the three injected services.
 */
using Gardalor.ClientServer;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "flv", RequestProcessorType=typeof(FlvProcessor))]
internal class FlvProcessor : RawRequestProcessorBase
{
  public FlvProcessor(PlatformServicesProvider platformServicesProvider,
                      IServerSettingsCache serverSettingsCache, VideoServerProvider videoServerProvider)
  : base(platformServicesProvider, serverSettingsCache, videoServerProvider)
  {

  }
}
