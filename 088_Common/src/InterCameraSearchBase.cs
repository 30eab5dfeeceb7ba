/*
 * Runs a search across several cameras: callers pass sample frame parts, a time range and a
 * channel list, and the class turns these into interactive search parameters, asks a
 * subclass-built coordinator to run the searches and forwards each found frame part, wrapped, to
 * frame-part subscribers. Per-channel windows come from the samples: the channel of the latest
 * sample inside a shifted window is placed first, and, when a session exists, each window is
 * narrowed by the session's transition delays and the list is re-sorted by start time. Subscriber
 * lists change lock-free through compare-and-exchange. ReleaseSearch shuts down any earlier
 * coordinator before a new one starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Windows;

using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Archiving.Kladr;
using Gardalor.Config;
using Gardalor.Lib;
using Gardalor.Search;

public abstract class InterCameraSearchBase : SearchWorkerBase
{
	/// <summary>
	/// Set from the parameters of the most recent Search call.
	/// </summary>
	private DateTime _searchStart;
	private DateTime _searchEnd;
	/// <summary>
	/// Read once from settings in the constructor; flattened by GetAllChannelIds and handed to
	/// every StartSearch call.
	/// </summary>
	private readonly Dictionary<Guid, List<Guid>> _channelGroups;
	/// <summary>
	/// Coordinator of the running search, or null when none has started or it was released.
	/// </summary>
	private CrossCameraSearchCoordinator _coordinator;
	/// <summary>
	/// AdjustChannelTimes skips all time narrowing while this is null.
	/// </summary>
	private ISearchSession _session;
	private readonly IEnumerable<Plan> _plans;
	private readonly AnalyseSystemFactory _analyseSystemFactory;

	//
	// Abstracts
	//

	protected abstract FramePartWithReqId ReadNextFramePart();

	/// <summary>
	/// Search calls StartSearches on the returned coordinator right away, so it must be non-null
	/// and not yet started.
	/// </summary>
	protected abstract CrossCameraSearchCoordinator StartSearch(InteractiveSearchParams searchParams, Action<FramePartWithReqId> onFramePart, SearchFinishedHandler onFinished, Dictionary<Guid, List<Guid>> channelGroups);

	/// <summary>
	/// The result gets IsInterCameraSearch set to true straight after, so it must not be null.
	/// </summary>
	protected abstract IndexatorSearchParams BuildIndexatorParams(List<FramePartWithReqId> frames);

	//
	// Props
	//

	public DateTime GetSearchStart()
	{
		return _searchStart;
	}

	public void SetSearchStart(DateTime value)
	{
		_searchStart=value;
	}

	public DateTime GetSearchEnd()
	{
		return _searchEnd;
	}

	public void SetSearchEnd(DateTime value)
	{
		_searchEnd=value;
	}

	/// <summary>
	/// Each call reads one more part from the subclass and wraps it.
	/// </summary>
	public IFramePart GetNextFrame()
	{
		return new CrossCameraMotionObject(ReadNextFramePart());
	}

	//
	// Events
	//

	private Action<IFramePart> framePartReceived;

	private SearchFinishedHandler searchFinished;

	/// <summary>
	/// Reads the current list, builds a combined one and swaps it in only if the field still holds
	/// what was read; otherwise it retries from the value seen, so concurrent subscribers are never
	/// lost.
	/// </summary>
	public void AddFramePartReceived(Action<IFramePart> handler)
	{
		Action<IFramePart> seen=framePartReceived;
		Action<IFramePart> expected;
		do
		{
			expected=seen;
			var combined=(Action<IFramePart>)Delegate.Combine(expected, handler);
			seen=Interlocked.CompareExchange(ref framePartReceived, combined, expected);
		}
		while(seen!=expected);
	}

	public void RemoveFramePartReceived(Action<IFramePart> handler)
	{
		Action<IFramePart> seen=framePartReceived;
		Action<IFramePart> expected;
		do
		{
			expected=seen;
			var reduced=(Action<IFramePart>)Delegate.Remove(expected, handler);
			seen=Interlocked.CompareExchange(ref framePartReceived, reduced, expected);
		}
		while(seen!=expected);
	}

	/// <summary>
	/// Same retry loop as the frame-part subscription, applied to the finished handlers.
	/// </summary>
	public void AddSearchFinished(SearchFinishedHandler handler)
	{
		SearchFinishedHandler seen=searchFinished;
		SearchFinishedHandler expected;
		do
		{
			expected=seen;
			var combined=(SearchFinishedHandler)Delegate.Combine(expected, handler);
			seen=Interlocked.CompareExchange(ref searchFinished, combined, expected);
		}
		while(seen!=expected);
	}

	public void RemoveSearchFinished(SearchFinishedHandler handler)
	{
		SearchFinishedHandler seen=searchFinished;
		SearchFinishedHandler expected;
		do
		{
			expected=seen;
			var reduced=(SearchFinishedHandler)Delegate.Remove(expected, handler);
			seen=Interlocked.CompareExchange(ref searchFinished, reduced, expected);
		}
		while(seen!=expected);
	}

	/// <summary>
	/// Returns null when the capability check fails; otherwise unwraps the part before building the
	/// descriptor.
	/// </summary>
	public FramePartHandle ConvertFramePart(IFramePart framePart)
	{
		if(!CapabilityChecker.IsAvailable())
		{
			return null;
		}

		return new TrackDescriptor(CrossCameraMotionObject.Unwrap(framePart));
	}

	/// <summary>
	/// Concatenates the groups in dictionary order; an id listed in two groups appears twice.
	/// </summary>
	public List<Guid> GetAllChannelIds()
	{
		var result=new List
			<Guid>();
		foreach(var group in _channelGroups)
		{
			result.AddRange(group.Value);
		}

		return result;
	}

	/// <summary>
	/// Unwraps each part to its raw frame before building parameters; always reports true.
	/// </summary>
	public virtual bool Search(DateTime fromTime, DateTime toTime,
		List<IFramePart> frameParts, List <Guid> channels)
	{
		var searchParams=CreateSearchParams(frameParts.Select(CrossCameraMotionObject.Unwrap).ToList(), channels, fromTime, toTime);
		return Search(searchParams, frameParts);
	}

	private bool Search(InteractiveSearchParams searchParams, List<IFramePart> frameParts)
	{
		// Releasing first keeps at most one coordinator alive per instance.
		ReleaseSearch();

		SetSearchStart(searchParams.fromTime);
		SetSearchEnd(searchParams.toTime);
		// Passes the finished handlers as they are now; delegates are immutable, so handlers added
		// after this call are not seen by this search.
		_coordinator=StartSearch(searchParams, OnFramePartReceived, searchFinished, _channelGroups);
		_coordinator.StartSearches();

		return true;
	}

	public void ReleaseSearch()
	{
		// Calling it again, or before any search, does nothing.
		if(_coordinator!=null)
		{
			_coordinator.Shutdown();
			_coordinator=null;
		}
	}

	protected InterCameraSearchBase(IEnumerable<Plan> plans, AnalyseSystemFactory analyseSystemFabric, ISearchSettings settings)
	{
		if(plans==null)
		{
			throw new ArgumentNullException("plans");
		}

		if(analyseSystemFabric==null)
		{
			throw new ArgumentNullException("analyseSystemFabric");
		}

		if(settings==null)
		{
			throw new ArgumentNullException("settings");
		}

		_plans=plans;
		_analyseSystemFactory=analyseSystemFabric;
		_channelGroups=settings.GetChannelGroups();

		// The session is created once here and reused by every search.
		InitializeSession();
	}

	protected void OnFramePartReceived(FramePartWithReqId framePart)
	{
		// Copying to a local keeps an unsubscribe between the null check and the call from causing
		// a null call.
		var handler=framePartReceived;
		if(handler!=null)
		{
			handler(new CrossCameraMotionObject(framePart));
		}
	}

	private static InteractiveSearchParams CreateDefaultParams(DateTime fromTime, DateTime toTime)
	{
		// Covers the whole frame in normalized coordinates.
		var area=new Rect(0, 0, 1, 1);

		return new InteractiveSearchParams(FramePartType.Average,
			fromTime, toTime, area, (double)0, (double)1,
			(double)0, (double)1, 10000, null, null, true, true, null, null);
	}

	/// <summary>
	/// Builds one entry per channel with the full range, then moves the priority channel to the
	/// front. Both bounds are shifted back by the grouping window; the latest in-window sample in
	/// list order picks that channel, else frames[0], so frames must be non-empty. Example:
	/// channels A, B, C with priority C give C, A, B; a priority channel not in the list leaves the
	/// order unchanged.
	/// </summary>
	private List<InteractiveSearchChannelParams> BuildChannelParams(DateTime fromTime, DateTime toTime,
		List<FramePartWithReqId> frames,
		List<Guid> channels)
	{
		List<InteractiveSearchChannelParams> ras =
			channels.Select(channel => new InteractiveSearchChannelParams {Channel = channel, FromTime = fromTime, ToTime = toTime}).ToList();

		var shiftedFrom=fromTime-GroupingThresholds.TimeWindow;
		var shiftedTo=toTime-GroupingThresholds.TimeWindow;

		var inWindow=FilterByTime(frames, shiftedFrom, shiftedTo);

		var bp = inWindow.Count != 0 ? inWindow[inWindow.Count - 1].Link.srcid : frames[0].Link.srcid;

		for(var i = 0; i<ras.Count; i++)
		{
			var ra = ras[i];
			if(ra.Channel.Equals(bp))
			{
				ras.RemoveAt(i);
				ras.Insert(0, new InteractiveSearchChannelParams {Channel = bp, FromTime = fromTime, ToTime = toTime});

				break;
			}
		}

		return ras;
	}

	private List<FramePartWithReqId> FilterByTime(List<FramePartWithReqId> frames, DateTime fromTime, DateTime toTime)
	{
		List<FramePartWithReqId> result = new List<FramePartWithReqId>();

		for(int i = 0; i < frames.Count; i++)
		{
			FramePartWithReqId ra = frames[i];
			// Strict bounds leave out samples exactly at either edge.
			if(ra.Link.timestmp > fromTime && ra.Link.timestmp < toTime)
			{
				result.Add(ra);
			}
		}

		return result;
	}

	/// <summary>
	/// Indexator parameters come first, then channel windows, then the session-based narrowing that
	/// may reorder them.
	/// </summary>
	private InteractiveSearchParams CreateSearchParams(List<FramePartWithReqId> frames, List<Guid> channels, DateTime fromTime, DateTime toTime)
	{
		var searchParams = CreateDefaultParams(fromTime, toTime);
		searchParams.IndexatorParams = BuildIndexatorParams(frames);
		searchParams.IndexatorParams.IsInterCameraSearch = true;

		var channelParams = BuildChannelParams(fromTime, toTime, frames, channels);
		AdjustChannelTimes(fromTime, toTime, channelParams, frames);

		searchParams.ChannelParams = channelParams;

		return searchParams;
	}

	private void InitializeSession()
	{
		_session=null;
		if(_plans==null)
		{
			return;
		}

		_session=_analyseSystemFactory.CreateSession();
		_session.Initialize(_plans.ToList());
	}

	/// <summary>
	/// The closing sort by FromTime replaces the order BuildChannelParams set, whenever narrowing
	/// leaves starts unequal.
	/// </summary>
	private void AdjustChannelTimes(DateTime fromTime, DateTime toTime, List<InteractiveSearchChannelParams> channelParams,
		List<FramePartWithReqId> frames)
	{
		if(_session==null)
		{
			return;
		}

		if(channelParams==null||channelParams.Count==0||frames==null||frames.Count==0)
		{
			return;
		}

		Guid firstAfterEndChannel, lastBeforeStartChannel;
		DateTime firstAfterEnd, lastBeforeStart;
		FindBoundaryFrames(fromTime, toTime, frames, out firstAfterEnd, out lastBeforeStart, out firstAfterEndChannel, out lastBeforeStartChannel);

		AdjustFromTimes(fromTime, lastBeforeStart, channelParams, lastBeforeStartChannel);
		AdjustToTimes(firstAfterEnd, toTime, channelParams, firstAfterEndChannel);

		if(channelParams.Count>0)
		{
			channelParams.Sort((left, right)
				=> left.FromTime.CompareTo(right.FromTime));
		}
	}

	/// <summary>
	/// Finds the latest sample at or before fromTime and the earliest at or after toTime. With no
	/// match the time stays MinValue or MaxValue and the channel falls back to frames[0]; strict
	/// comparisons keep the first of equal timestamps.
	/// </summary>
	private static void FindBoundaryFrames(DateTime fromTime, DateTime toTime, List<FramePartWithReqId> frames, out DateTime firstAfterEnd, out DateTime lastBeforeStart, out Guid firstAfterEndChannel, out Guid lastBeforeStartChannel)
	{
		lastBeforeStartChannel=frames[0].Link.srcid;
		lastBeforeStart=DateTime.MinValue;
		foreach(var frame in frames)
		{
			if(frame.Link.timestmp>lastBeforeStart&&frame.Link.timestmp<=fromTime)
			{
				lastBeforeStart=frame.Link.timestmp;
				lastBeforeStartChannel=frame.Link.srcid;
			}
		}

		firstAfterEndChannel=frames[0].Link.srcid;
		firstAfterEnd=DateTime.MaxValue;
		foreach(var frame in frames)
		{
			if(frame.Link.timestmp<firstAfterEnd&&frame.Link.timestmp>=toTime)
			{
				firstAfterEnd=frame.Link.timestmp;
				firstAfterEndChannel=frame.Link.srcid;
			}
		}
	}

	/// <summary>
	/// Sets each start to the later of fromTime and lastSeen plus the transition delay. Example:
	/// fromTime 10:00, lastSeen 9:58, delay 5 minutes gives 10:03. Channels with no transition
	/// entry keep their start.
	/// </summary>
	private void AdjustFromTimes(DateTime fromTime, DateTime lastSeen, List<InteractiveSearchChannelParams> channelParams,
		Guid sourceChannel)
	{
		var transitions=_session.GetTransitionTimes(sourceChannel, lastSeen);
		for(var i=0; i<channelParams.Count; i++)
		{
			var item = channelParams[i];
			var channel = item.Channel;
			TimeSpan delay;
			if(transitions.TryGetValue(channel, out delay))
			{
				if(fromTime>lastSeen+delay)
				{
					item.FromTime=fromTime;
				}
				else
				{
					item.FromTime=lastSeen+delay;
				}
			}

			// Writing the item back matters if the element type is a value type.
			channelParams[i]=item;
		}
	}

	/// <summary>
	/// Sets each end to the earlier of toTime and firstSeen minus the delay. Example: toTime 11:00,
	/// firstSeen 11:04, delay 6 minutes gives 10:58. With firstSeen at MaxValue and a positive
	/// delay, toTime is kept.
	/// </summary>
	private void AdjustToTimes(DateTime firstSeen, DateTime toTime, List<InteractiveSearchChannelParams> channelParams,
		Guid sourceChannel)
	{
		var transitions=_session.GetTransitionTimes(sourceChannel, firstSeen);
		for(var i=0; i<channelParams.Count; i++)
		{
			var item = channelParams[i];
			var channel = item.Channel;
			TimeSpan delay;
			if(transitions.TryGetValue(channel, out delay))
			{
				if(firstSeen-delay>toTime)
				{
					item.ToTime=toTime;
				}
				else
				{
					item.ToTime=firstSeen-delay;
				}
			}

			channelParams[i]=item;
		}
	}
}
