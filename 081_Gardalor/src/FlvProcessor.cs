using Gardalor.ClientServer;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(NeedAuth = true, RequestName = "flv", RequestProcessorType=typeof(FlvProcessor))]
internal class FlvProcessor : SiteRequestProcessor
{
  public FlvProcessor(PlatformServicesProvider platformServicesProvider,
                      IServerSettingsCache serverSettingsCache)
  : base(platformServicesProvider, serverSettingsCache)
  {

  }
}
