using Gardalor.ClientServer;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "events", RequestProcessorType = typeof(EventsProcessor))]
internal class EventsProcessor : SiteRequestProcessor
{
  public EventsProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache) :
    base(platformServicesProvider, serverSettingsCache)
  {
  }
}
