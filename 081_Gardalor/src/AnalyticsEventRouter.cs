/*
 * Routes analytics events according to an attribute on the raw event's type. Events whose type
 * lacks the attribute are dropped. Otherwise the event may be wrapped as a channel core event and
 * passed to the distributor, sent back as a command to the analyst that raised it, or both. The
 * attribute lookup is reflected once per type and then cached. The initiating analyst is found
 * among the channel's analysers by matching its type GUID to the initiator's plugin id.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Gardalor.VideoAnalyticsServer;
using System;
using System.Collections.Generic;
using System.Linq;

public class AnalyticsEventRouter
  : IService, IVideoAnalyticsEventSink
{
  public AnalyticsEventRouter(
    IChannelAnalysersProvider c,
    CoreEventsDistributor d)
  {
    _channelAnalysersProvider = c;
    _coreEventsDistributor = d;
  }

  public void OnVideoAnalyticsEvent(VideoAnalyticsServerEvent c)
  {
    var d = GetDistributeEventOnArchiveServerAttribute(c);

    // Without the attribute the event is neither distributed nor returned to its initiator.
    if (d == null) return;

    if (d.DistributeAsEvent)
    {
      CoreEvent p = CoreEvent.CreateChannelEvent(c.ChannelId, c.RawEvent, c.EventInitiator, c.EventCategory);

      _coreEventsDistributor.DistributeCoreEvent(p);
    }

    if (d.SendToInitiator)
    {
      SendEventToInitiator(c);
    }
  }

  private DistributeEventOnArchiveServerAttribute GetDistributeEventOnArchiveServerAttribute (
    VideoAnalyticsServerEvent videoAnalyticsServerEvent)
  {
    Type c = videoAnalyticsServerEvent.RawEvent.GetType();

    DistributeEventOnArchiveServerAttribute d;

    // Misses are stored as null too, so a type without the attribute is reflected only once.
    if (!_typeToDistributeAttributeCache.TryGetValue(c, out d))
    {
      d = videoAnalyticsServerEvent.RawEvent.GetType().GetCustomAttributes(
          typeof(DistributeEventOnArchiveServerAttribute), false).FirstOrDefault()
            as DistributeEventOnArchiveServerAttribute;

      _typeToDistributeAttributeCache[c] = d;
    }

    return d;
  }

  private void SendEventToInitiator(VideoAnalyticsServerEvent c)
  {
    VideoAnalyst d = FindInitiatorAnalyst(c);

    if (d == null) return;

    var p = new ProcessEventFromVideoAnalyticsServerCommand(c.RawEvent);

    d.ProcessCommand(p);
  }

  private VideoAnalyst FindInitiatorAnalyst(VideoAnalyticsServerEvent c)
  {
    Guid d = ((ExternalEventInitiator) c.EventInitiator).ExternalPluginId;

    // Takes the first analyser on the channel whose type GUID equals the plugin id; with no match
    // it yields null and the send is skipped.
    return _channelAnalysersProvider._YZtvSVrCcad4hjA7MUQZ9O0ISQh(
      c.ChannelId, true, false, false)._XkGcFymljJAjneD8oJMjuk80ddG().
        FirstOrDefault(c2 => c2.GetType().GUID == d);
  }

  private readonly IChannelAnalysersProvider _channelAnalysersProvider;

  private readonly CoreEventsDistributor _coreEventsDistributor;

  private readonly Dictionary<Type, DistributeEventOnArchiveServerAttribute> _typeToDistributeAttributeCache =
    new Dictionary<Type, DistributeEventOnArchiveServerAttribute>();
}
