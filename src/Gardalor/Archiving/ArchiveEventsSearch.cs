using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Archiving
{
	/// <summary>
	/// What a client asks of the unified log (journal): the selected channels, categories, event types, initiator
	/// types and initiators, the time range and direction, the page (Offset, Limit) and a comment filter.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class UnifiedLogEventsSearchParams
	{
		public UnifiedLogEventsSearchParams(SelectedItemsStrict<Guid> selectedChannels,
			SelectedItemsStrict<EventCategories> selectedCategories, SelectedItemsStrict<Guid> selectedEventTypes,
			DateTime? startTime, DateTime? finishTime, SelectedItemsStrict<EventInitiatorTypes> selectedInitiatorTypes,
			SelectedItemsStrict<Guid> selectedInitiators, bool isSearchFromBegin, int offset, int limit, string comment)
		{
			SelectedChannels = selectedChannels;
			SelectedCategories = selectedCategories;
			SelectedEventTypes = selectedEventTypes;
			StartTime = startTime;
			FinishTime = finishTime;
			SelectedInitiatorTypes = selectedInitiatorTypes;
			SelectedInitiators = selectedInitiators;
			IsSearchFromBegin = isSearchFromBegin;
			Offset = offset;
			Limit = limit;
			Comment = comment;
		}

		/// <summary>The reports' form: categories, initiator types and initiators as plain selections (All: every value), no paging.</summary>
		public UnifiedLogEventsSearchParams(SelectedItemsStrict<Guid> selectedChannels,
			SelectedItems<EventCategories> selectedCategories, SelectedItemsStrict<Guid> selectedEventTypes,
			DateTime? startTime, DateTime? finishTime, SelectedItems<EventInitiatorTypes> selectedInitiatorTypes,
			SelectedItems<Guid> selectedInitiators, bool isSearchFromBegin, int offset = 0, int limit = 0, string comment = null)
			: this(selectedChannels, SelectedItemsStrict<EventCategories>.CreateStrictSelective(selectedCategories.All
					? Enum.GetValues(typeof(EventCategories)).Cast<EventCategories>().ToList() : selectedCategories.Items),
				selectedEventTypes, startTime, finishTime, SelectedItemsStrict<EventInitiatorTypes>.CreateStrictSelective(selectedInitiatorTypes.All
					? Enum.GetValues(typeof(EventInitiatorTypes)).Cast<EventInitiatorTypes>().ToList() : selectedInitiatorTypes.Items),
				SelectedItemsStrict<Guid>.CreateStrictSelective(selectedInitiators.Items), isSearchFromBegin, offset, limit, comment)
		{
		}

		public SelectedItemsStrict<Guid> SelectedChannels { get; private set; }
		public SelectedItemsStrict<EventCategories> SelectedCategories { get; private set; }
		public SelectedItemsStrict<Guid> SelectedEventTypes { get; private set; }
		public DateTime? StartTime { get; private set; }
		public DateTime? FinishTime { get; private set; }
		public SelectedItemsStrict<EventInitiatorTypes> SelectedInitiatorTypes { get; private set; }
		public SelectedItemsStrict<Guid> SelectedInitiators { get; private set; }
		public bool IsSearchFromBegin { get; private set; }
		public int Offset { get; private set; }
		public int Limit { get; private set; }
		public string Comment { get; private set; }
	}

	/// <summary>
	/// What a client asks of the special lists: the events of one type on the selected channels (null selects every
	/// channel) and categories, the time range and direction, the page (Offset, Limit), a comment filter and extra
	/// query conditions.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SpecialEventsSearchParams
	{
		public SpecialEventsSearchParams(SelectedItemsStrict<Guid> selectedChannels, Guid selectedEventTypeId,
			SelectedItemsStrict<EventCategories> selectedCategories, DateTime? startTime, DateTime? finishTime,
			bool isSearchFromBegin, int offset, int limit, string comment, RawQueryOptions queryOptions)
		{
			SelectedChannels = selectedChannels;
			SelectedEventTypeId = selectedEventTypeId;
			SelectedCategories = selectedCategories;
			StartTime = startTime;
			FinishTime = finishTime;
			IsSearchFromBegin = isSearchFromBegin;
			Offset = offset;
			Limit = limit;
			Comment = comment;
			QueryOptions = queryOptions;
		}

		/// <summary>
		/// The search as the plug-ins ask it: the categories as a selection that may be all of them, and whether the
		/// events' optional fields are read and which more event types are searched.
		/// </summary>
		public SpecialEventsSearchParams(SelectedItemsStrict<Guid> selectedChannels, Guid selectedEventTypeId,
			SelectedItems<EventCategories> selectedCategories, DateTime? startTime, DateTime? finishTime,
			bool isSearchFromBegin, int offset, int limit, string comment = null, RawQueryOptions queryOptions = null,
			bool needOptionalFields = false, SelectedItemsStrict<Guid> selectedEventTypeIds = null)
			: this(selectedChannels, selectedEventTypeId, SelectedItemsStrict<EventCategories>.CreateStrictSelective(selectedCategories.All
					? Enum.GetValues(typeof(EventCategories)).Cast<EventCategories>().ToList() : selectedCategories.Items),
				startTime, finishTime, isSearchFromBegin, offset, limit, comment, queryOptions)
		{
			NeedOptionalFields = needOptionalFields;
			SelectedEventTypeIds = selectedEventTypeIds;
		}

		public SelectedItemsStrict<Guid> SelectedChannels { get; private set; }
		public Guid SelectedEventTypeId { get; private set; }
		public SelectedItemsStrict<EventCategories> SelectedCategories { get; private set; }
		public DateTime? StartTime { get; private set; }
		public DateTime? FinishTime { get; private set; }
		public bool IsSearchFromBegin { get; private set; }
		public int Offset { get; private set; }
		public int Limit { get; private set; }
		public string Comment { get; private set; }
		public RawQueryOptions QueryOptions { get; private set; }
		public bool NeedOptionalFields { get; private set; }
		public SelectedItemsStrict<Guid> SelectedEventTypeIds { get; private set; }
	}

	/// <summary>
	/// Unified log events a server found, with the time up to which its log was written when it searched.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class FindUnifiedLogEventsResult
	{
		public FindUnifiedLogEventsResult()
			: this(null, new IArchiveEventWithInitiator[0])
		{
		}

		public FindUnifiedLogEventsResult(DateTime? operationLastTime, IArchiveEventWithInitiator[] events)
		{
			OperationLastTime = operationLastTime;
			Events = events ?? new IArchiveEventWithInitiator[0];
		}

		public DateTime? OperationLastTime { get; private set; }

		public IArchiveEventWithInitiator[] Events { get; private set; }
	}

	/// <summary>
	/// Special-list events a server found, with the time up to which its archive was written when it searched.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class FindSpecialEventsResult
	{
		public FindSpecialEventsResult()
			: this(null, new IArchiveEvent[0])
		{
		}

		public FindSpecialEventsResult(DateTime? lastWritingTime, IArchiveEvent[] events)
		{
			LastWritingTime = lastWritingTime;
			Events = events ?? new IArchiveEvent[0];
		}

		public DateTime? LastWritingTime { get; private set; }

		public IArchiveEvent[] Events { get; private set; }
	}

	/// <summary>A configured channel as the archive reader lists it.</summary>
	public class RawChannelInfo
	{
		public RawChannelInfo(Guid id, string name, string ip)
		{
			Id = id;
			Name = name;
			Ip = ip;
		}

		public Guid Id { get; private set; }
		public string Name { get; private set; }
		public string Ip { get; private set; }
	}

	/// <summary>An event type as the archive reader lists it: its id, name and the names of its subclasses.</summary>
	public class EventTypeInfo
	{
		public EventTypeInfo(Guid id, string name, IEnumerable<string> subClassNames)
		{
			Id = id;
			Name = name;
			SubClassNames = subClassNames == null ? new List<string>() : subClassNames.ToList();
		}

		public Guid Id { get; private set; }
		public string Name { get; private set; }
		public List<string> SubClassNames { get; private set; }
	}

	/// <summary>Which archived frame FindVideoFrameNearest takes relative to the time asked.</summary>
	public enum FrameSearchDirection
	{
		Nearest,
		Precise = Nearest,
		Next,
		Prev,
	}

	/// <summary>
	/// Joins the results the servers give for one search, and cuts the joined result to the page the search asked
	/// for (each server is asked for Offset + Limit events from the start).
	/// </summary>
	public interface IResultMerger
	{
		FindUnifiedLogEventsResult Merge(FindUnifiedLogEventsResult first, FindUnifiedLogEventsResult second);

		FindSpecialEventsResult Merge(FindSpecialEventsResult first, FindSpecialEventsResult second);

		FindUnifiedLogEventsResult EnrichGuiNames(FindUnifiedLogEventsResult result, UnifiedLogEventsSearchParams searchParams);

		FindSpecialEventsResult EnrichGuiNames(FindSpecialEventsResult result, SpecialEventsSearchParams searchParams);
	}

	public class ResultMerger : IResultMerger
	{
		public FindUnifiedLogEventsResult Merge(FindUnifiedLogEventsResult first, FindUnifiedLogEventsResult second)
		{
			return new FindUnifiedLogEventsResult(EarlierOf(first.OperationLastTime, second.OperationLastTime),
				first.Events.Concat(second.Events).ToArray());
		}

		public FindSpecialEventsResult Merge(FindSpecialEventsResult first, FindSpecialEventsResult second)
		{
			return new FindSpecialEventsResult(EarlierOf(first.LastWritingTime, second.LastWritingTime),
				first.Events.Concat(second.Events).ToArray());
		}

		public FindUnifiedLogEventsResult EnrichGuiNames(FindUnifiedLogEventsResult result, UnifiedLogEventsSearchParams searchParams)
		{
			return new FindUnifiedLogEventsResult(result.OperationLastTime,
				Page(result.Events, searchParams.IsSearchFromBegin, searchParams.Offset, searchParams.Limit));
		}

		public FindSpecialEventsResult EnrichGuiNames(FindSpecialEventsResult result, SpecialEventsSearchParams searchParams)
		{
			return new FindSpecialEventsResult(result.LastWritingTime,
				Page(result.Events, searchParams.IsSearchFromBegin, searchParams.Offset, searchParams.Limit));
		}

		/// <summary>
		/// A server's archive is known complete only up to its own last time, so the joined result is complete up
		/// to the earlier of the two.
		/// </summary>
		private static DateTime? EarlierOf(DateTime? first, DateTime? second)
		{
			if (!first.HasValue)
				return second;
			if (!second.HasValue)
				return first;
			return first.Value <= second.Value ? first : second;
		}

		private static T[] Page<T>(IEnumerable<T> events, bool fromBegin, int offset, int limit) where T : IArchiveEvent
		{
			var ordered = fromBegin
				? events.OrderBy(e => e.RawEvent.EventTime)
				: events.OrderByDescending(e => e.RawEvent.EventTime);
			return ordered.Skip(offset).Take(limit).ToArray();
		}
	}
}
