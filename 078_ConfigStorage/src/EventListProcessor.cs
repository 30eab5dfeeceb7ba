/*
 * Lists the id and GUI name of each event description in the current catalog. A description is
 * kept only when it is non-null, its type is selectable by EventTypeFilter, and its GUI name is
 * non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;

public class EventListProcessor : ServerCommandProcessorBase
{
	public override object Execute()
	{
		Dictionary<Guid, EventDescription> config = EventCatalog.GetActualEventsConfig().EventDescriptions;
		// Здесь удаляются сложные не корневые события
		var descriptions = new Dictionary<Guid, string>();
		foreach (KeyValuePair<Guid, EventDescription> o in config)
		{
			EventDescription ed;
			if (config.TryGetValue(o.Key, out ed))
			{
				if (ed != null && EventTypeFilter.IsSelectable(ed.EventType) && !string.IsNullOrEmpty(ed.GUIName))
				{
					// The entry is keyed by ed.GUID rather than the dictionary key, so two
					// descriptions sharing a GUID make Add throw.
					descriptions.Add(ed.GUID, ed.GUIName);
				}
			}
		}

		return descriptions.Select(ev => new EventInfo
			{
				Id = ev.Key,
				GuiName = ev.Value
			}).ToList();
	}
}
