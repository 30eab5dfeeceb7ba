/*
 * Prunes an event-description dictionary in place for a user group, so every holder of the same
 * dictionary sees the removals. The constructor maps each source id, read from
 * EventSourceAttribute on each event type, to the event type ids it raises.
 * RemoveForbiddenEventsForUserGroup then deletes the events of forbidden modules and, when the
 * group lacks archive-mark access, the archive-mark event.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public class EventDescriptionFilter
{
	private readonly Dictionary<Guid, EventDescription> _eventDescriptions;
	private readonly Dictionary<Guid, List<Guid>> _moduleEventTypes = new Dictionary<Guid, List<Guid>>();

	public EventDescriptionFilter(Dictionary<Guid, EventDescription> eventDescriptions)
	{
		_eventDescriptions = eventDescriptions;
		ConstructModulesToEventTypeMap(eventDescriptions);
	}

	public void RemoveForbiddenEventsForUserGroup(UserGroup group)
	{
		RemoveForbiddenModuleEvents(group.ForbiddenAnaliticModules);
		RemoveForbiddenSystemEvents(group);
	}

	private void RemoveForbiddenModuleEvents(IReadOnlyCollection<Guid> forbiddenModules)
	{
		if (forbiddenModules.Count == 0 || _eventDescriptions == null)
			return;
		foreach (var moduleId in forbiddenModules)
		{
			List<Guid> eventTypes;
			if (!_moduleEventTypes.TryGetValue(moduleId, out eventTypes))
				continue;
			foreach (var eventTypeId in eventTypes)
			{
				if (_eventDescriptions.ContainsKey(eventTypeId))
					_eventDescriptions.Remove(eventTypeId);
			}
		}
	}

	private void RemoveForbiddenSystemEvents(UserGroup group)
	{
		if (group.CanAccessArchiveMarks)
			return;
		// The key is the Type.GUID of ArchiveMarkEvent, so it matches only an entry keyed by that
		// same GUID.
		var archiveMarkEvent = typeof(ArchiveMarkEvent).GUID;
		if (!_eventDescriptions.ContainsKey(archiveMarkEvent))
			return;
		_eventDescriptions.Remove(archiveMarkEvent);
	}

	/// <summary>
	/// An event type that carries several EventSourceAttribute instances is listed under each of
	/// their source ids, so forbidding any one of those modules removes it. The map is built once
	/// and later removals do not update it.
	/// </summary>
	private void ConstructModulesToEventTypeMap(Dictionary<Guid, EventDescription> eventDescriptions)
	{
		foreach (var eventTypeId in eventDescriptions.Keys)
		{
			foreach (var attribute in eventDescriptions[eventTypeId].EventType
				.GetCustomAttributes(typeof(EventSourceAttribute)))
			{
				var sourceId = ((EventSourceAttribute) attribute).SourceId;
				if (_moduleEventTypes.ContainsKey(sourceId))
				{
					_moduleEventTypes[sourceId].Add(eventTypeId);
				}
				else
				{
					_moduleEventTypes.Add(sourceId, new List<Guid> {eventTypeId});
				}
			}
		}
	}
}
