/*
 * Returns the id and display name of every catalog event whose type EventTypeFilter allows and
 * whose GUIName is not empty. Entries are gathered into a Guid-keyed dictionary and then projected
 * into a list of EventInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ConfigStorage;

using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;
using Gardalor;

public class EventDescriptionsProcessor : ClientCommandProcessorBase
{
    public EventDescriptionsProcessor(ICommonConfigReader commonConfigReader) : base(commonConfigReader) { }
    protected override object ExecuteCommand(IChannelCommandHost request)
    {


        var eventDescriptions = EventCatalog.GetInstance().EventDescriptions;
        var eventTypeNameDic = new Dictionary<Guid, string>();

        foreach (var eventGuid in eventDescriptions)
        {
            EventDescription ev;
            // Entries with a null description are skipped.
            if (eventDescriptions.TryGetValue(eventGuid.Key, out ev) && ev != null)
            {
                if (EventTypeFilter.IsAllowed(ev.EventType) && !string.IsNullOrEmpty(ev.GUIName))
                {
                    // The dictionary is keyed by the description's own GUID, so Add throws if two
                    // descriptions share one.
                    eventTypeNameDic.Add(ev.GUID, ev.GUIName);
                }
            }
        }

        var res = eventTypeNameDic.Select(ev => new ConfigStorage.RequestProcessors.ServerSideCommandsProcessors.EventInfo{Id = ev.Key, GuiName = ev.Value}).ToList();
        return res;
    }
}
