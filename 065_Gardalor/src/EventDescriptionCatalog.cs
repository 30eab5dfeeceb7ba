/*
 * Exposes the event descriptions whose first subclass name is "EventTree.Server", building that
 * filter lazily on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

public class EventDescriptionCatalog
{
	private readonly Dictionary<Guid, EventDescription> _eventDescriptions;
	private readonly Lazy<IEnumerable<EventDescription>> _serverEvents;

	public EventDescriptionCatalog(Dictionary<Guid, EventDescription> eventDescriptions)
	{
		_eventDescriptions = eventDescriptions;
		// PublicationOnly lets concurrent first readers each run the factory and keeps the first
		// result. The cached value is a deferred Where query, so each enumeration re-reads the
		// dictionary and sees any later additions or removals.
		_serverEvents =
			new Lazy<IEnumerable<EventDescription>>(GetServerEventDescriptions, LazyThreadSafetyMode.PublicationOnly);
	}

	public IEnumerable<EventDescription> ServerEventDescriptions => _serverEvents.Value;

	private IEnumerable<EventDescription> GetServerEventDescriptions()
	{
		return _eventDescriptions.Values.Where(description =>
		{
			var firstOrDefault = description.SubClassNames.FirstOrDefault();
			if (string.IsNullOrEmpty(firstOrDefault))
				return false;
			return "EventTree.Server" == firstOrDefault;
		});
	}
}
