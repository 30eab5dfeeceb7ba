/*
 * Registers the "events" request without authentication; all of its behaviour comes from
 * RawRequestProcessorBase, which receives the three services passed in.
 */
using Gardalor.ClientServer;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "events", RequestProcessorType = typeof(EventsProcessor))]
internal class EventsProcessor : RawRequestProcessorBase
{
  public EventsProcessor(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache, VideoServerProvider videoServerProvider) :
    base(platformServicesProvider, serverSettingsCache, videoServerProvider)
  {
  }
}
