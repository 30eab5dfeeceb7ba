/*
 * Runs stepwise cross-camera searches that look for an object's earlier or later appearance on
 * other channels, building a time window next to the current one and passing it to the searcher
 * that the derived class starts. StartInteractiveSearch reports the links gathered in the previous
 * step, stops any running searcher, builds per-channel parameters and launches a new
 * GroupFrameSearcher. Found parts come back through OnFramePartFound to the partFound subscribers,
 * and completion reaches OnSearchCompleted through the searchCompleted delegate, which updates the
 * enabled, valid and result flags. When configuration supplies plans, per-channel transit delays
 * narrow each channel's window before the search starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.Analysis.CrossCameraTracking;
using System.Threading;

public abstract partial class CrossCameraSearchBase : ArchivedPart {
    private DateTime windowStart;
    public DateTime GetWindowStart() {
        return this.windowStart;
    }
    public void SetWindowStart(DateTime value) {
        this.windowStart = value;
    }
    private DateTime windowEnd;
    public DateTime GetWindowEnd() {
        return this.windowEnd;
    }
    public void SetWindowEnd(DateTime value) {
        this.windowEnd = value;
    }
    private CrossCameraTrackingStepSearchDirection searchDirection;
    public CrossCameraTrackingStepSearchDirection SearchDirection {
        get {
            return this.searchDirection;
        }
        set {
            this.searchDirection = value;
        }
    }
    /// <summary>
    /// Server-to-channel map read from the context in the constructor and handed to every searcher
    /// that is started.
    /// </summary>
    private readonly Dictionary<Guid, List<Guid>>
      channelGroups;
    /// <summary>
    /// The searcher of the running step, or null when none is running. StopCurrentSearch releases
    /// it before a new one replaces it.
    /// </summary>
    private GroupFrameSearcher currentSearcher;
    private bool isEnabled;
    public bool GetIsEnabled() {
        return this.isEnabled;
    }
    private bool isValid;
    public bool GetIsValid() {
        return this.isValid;
    }
    private bool hasResult;
    public bool HasResult {
        get { return this.hasResult; }
    }
    /// <summary>
    /// Delay estimator built from configured plans. It stays null when no plans exist, and
    /// AdjustChannelTimes then leaves the channel windows unchanged.
    /// </summary>
    private ISearchSession channelDelayTable;
    private readonly AnalyseSystemFactory analyseSystemFactory;
    public ExcludedObject CreateFrameWrapper() {
        return new SearchFrameWrapper(CreateRequestPart());
    }
    protected abstract FramePartWithReqId CreateRequestPart();
    /// <summary>
    /// Assumes items are already sorted by time and returns the position that keeps them sorted; an
    /// item whose time equals an existing one goes after the first match. Example: times [1,3,5]
    /// and item 4 give index 2; a single item with the same time as the new one gives 1.
    /// </summary>
    public int FindInsertIndex(IList<ExcludedObject> items, ExcludedObject item) {
        var count = items.Count;
        if (count == 0) { return 0; }
        if (items[0].GetTime() > item.GetTime()) { return 0; }
        if (items[count - 1].GetTime() < item.GetTime()) { return count; }
        for (var i = 0; i < count - 1; i++) {
            if (items[i].GetTime() <= item.GetTime() && items[i + 1].GetTime() >= item.GetTime()) {
                return i + 1;
            }
        }
        return count;
    }
    /// <summary>
    /// Lock-free subscribe: combines into a new delegate and swaps it in only if the field still
    /// holds the value that was read. If another thread changed it in between, the loop repeats.
    /// </summary>
    public void AddPartFoundHandler(Action<ExcludedObject, int> handler) {
        Action<ExcludedObject, int> previous;
        Action<ExcludedObject, int> current = this.partFound;
        do {
            previous = current;
            var combined = (Action<ExcludedObject, int>)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(
              ref this.partFound, combined, previous);
        } while (current != previous);
    }
    /// <summary>
    /// Same compare-and-swap loop as the add method, but removing the handler. Removing a handler
    /// that was never added leaves the delegate unchanged.
    /// </summary>
    public void RemovePartFoundHandler(Action<ExcludedObject, int> handler) {
        Action<ExcludedObject, int> previous;
        Action<ExcludedObject, int> current = this.partFound;
        do {
            previous = current;
            var remaining = (Action<ExcludedObject, int>)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(
              ref this.partFound, remaining, previous);
        } while (current != previous);
    }
    /// <summary>
    /// Adds a completion handler with the same retry loop. The constructor uses it to register
    /// OnSearchCompleted.
    /// </summary>
    public void AddStatusHandler(SearchCompletedCallback handler) {
        SearchCompletedCallback previous;
        SearchCompletedCallback current = this.searchCompleted;
        do {
            previous = current;
            var combined = (SearchCompletedCallback)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(
              ref this.searchCompleted, combined, previous);
        } while (current != previous);
    }
    public void RemoveStatusHandler(SearchCompletedCallback handler) {
        SearchCompletedCallback previous;
        SearchCompletedCallback current = this.searchCompleted;
        do {
            previous = current;
            var remaining = (SearchCompletedCallback)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(
              ref this.searchCompleted, remaining, previous);
        } while (current != previous);
    }
    /// <summary>
    /// Returns null when the frame-track feature flag is off, so callers must handle a missing
    /// track.
    /// </summary>
    public IFrameTrack CreateFrameTrack(ExcludedObject item) {
        if (!FeatureFlags.IsFrameTrackEnabled) { return null; }
        return new FrameTrack(SearchFrameWrapper.GetFramePart(item));
    }
    /// <summary>
    /// Flattens every group's channel list in dictionary order. A channel listed in more than one
    /// group appears more than once.
    /// </summary>
    public List<Guid> CollectChannelIds() {
        var result = new List<Guid>();
        foreach (var group in this.channelGroups) {
            result.AddRange(group.Value);
        }
        return result;
    }
    public virtual bool StartInteractiveSearch(CrossCameraTrackingStepSearchDirection direction, List<ExcludedObject> items, List<Guid> channelIds) {
        // Reports the links gathered in the previous step before the new search starts;
        // RaiseLinksCollected also creates or clears the collection list, so links are gathered
        // only once someone subscribes to LinksCollected.
        if (this.LinksCollected != null) {
            this.RaiseLinksCollected(items);
        }
        this.StopCurrentSearch();
        this.isEnabled = true;
        this.isValid = true;
        this.hasResult = false;
        // The window is built from the previous startTime and endTime. Storing the new window just
        // below makes the next step continue on from this one.
        var searchParams = this.CreateInteractiveSearchParams(
            items.Select(SearchFrameWrapper.GetFramePart).ToList(), direction, channelIds);
        this.startTime = searchParams.fromTime;
        this.endTime = searchParams.toTime;
        this.SearchDirection = direction;
        // The searchCompleted delegate is passed as it stands now. Delegates are immutable, so
        // handlers added after this call do not reach this searcher.
        this.currentSearcher = this.StartSearch(searchParams, this.searchSource,
            (part, index) => {
            this.OnFramePartFound(part, index);
        }, this.searchCompleted, this.channelGroups);
        this.currentSearcher.StartSearches();
        return true;
    }
    public void StopCurrentSearch() {
        if (this.currentSearcher != null) {
            this.currentSearcher.Release();
            this.currentSearcher = null;
        }
    }
    /// <summary>
    /// Resets both flags, then, on a hit, clears isEnabled for PreviousPart or isValid for
    /// NextPart. Any other direction, or no hit, leaves both flags true.
    /// </summary>
    protected virtual void OnSearchCompleted(bool found) {
        this.hasResult = found;
        this.isValid = true;
        this.isEnabled = true;
        if (found) {
            switch (this.SearchDirection) {
                case CrossCameraTrackingStepSearchDirection.PreviousPart:
                    this.isEnabled = false;
                    break;
                case CrossCameraTrackingStepSearchDirection.NextPart:
                    this.isValid = false;
                    break;
            }
        }
    }
    protected CrossCameraSearchBase(AnalyseSystemFactory factory,
      FrameContext context) {
        // Assigned before the factory check, so it is set even though a null factory aborts
        // construction.
        this.searchSource = new FramePartPositionCalculator();
        if (factory == null) { throw new ArgumentNullException("analyseSystemFabric"); }
        this.analyseSystemFactory = factory;
        // The context must be an IndexatorChannelMapper; any other type makes this cast throw.
        this.channelGroups = ((IndexatorChannelMapper)context).ServerChannelMap();
        // Runs only after analyseSystemFactory is assigned, because it needs the factory to create
        // the session.
        this.InitializeDelayTable();
        this.isEnabled = true;
        this.isValid = true;
        this.hasResult = false;
        this.AddStatusHandler(this.OnSearchCompleted);
    }
    protected abstract GroupFrameSearcher StartSearch(
      InteractiveSearchParams parameters, IFramePartIndexer indexer, Action<FramePartWithReqId, int>
      partFoundHandler, SearchCompletedCallback completedHandler,
      Dictionary<Guid, List<Guid>> groups);
    protected abstract IndexatorSearchParams CreateIndexatorParams();
    protected readonly IFramePartIndexer searchSource;
    protected void OnFramePartFound(FramePartWithReqId part, int index) {
        if (this.collectedLinks != null && part != null && part.Link != null) {
            this.collectedLinks.Add(part.Link);
        }
        var handler = this.partFound;
        if (handler != null) {
            handler(new SearchFrameWrapper(part), index);
        }
    }
    /// <summary>
    /// Covers the whole unit area for moving objects. The remaining arguments are fixed search
    /// settings that callers cannot change here.
    /// </summary>
    private static InteractiveSearchParams CreateSearchParams(DateTime from, DateTime to) {
        var area = new Rect(0, 0, 1, 1);
        return new InteractiveSearchParams(FramePartType.MovingObject, from, to, area,
          0, 1, 0, 1, 10000, null, null, true,
          true, null, null);
    }
    /// <summary>
    /// Gives each channel the full window, then moves the channel of the part seen latest in (from
    /// - interval, to - interval) to the front. If no part falls in that range, it uses the first
    /// part's channel, so frameParts must not be empty.
    /// </summary>
    protected List<InteractiveSearchChannelParams> BuildChannelParams(DateTime from, DateTime to, List<FramePartWithReqId> frameParts, List<Guid> channelIds) {
        var channels = channelIds.Select(channel =>
          new InteractiveSearchChannelParams { Channel = channel, FromTime = from, ToTime = to })
          .ToList();
        var filterFrom = from - Constants.CrossCameraSearchInterval;
        var filterTo = to - Constants.CrossCameraSearchInterval;
        var filtered = this.FilterFrameParts(frameParts, filterFrom, filterTo);
        var firstChannel = filtered.Count != 0
          ? filtered[filtered.Count - 1].Link.srcid
          : frameParts[0].Link.srcid;
        for (var i = 0; i < channels.Count; i++) {
            var channelParams = channels[i];
            if (channelParams.Channel.Equals(firstChannel)) {
                // Removing and breaking right away keeps the loop index valid; only the first
                // matching entry is moved.
                channels.RemoveAt(i);
                channels.Insert(0, new InteractiveSearchChannelParams {
                    Channel = firstChannel,
                    FromTime = from,
                    ToTime = to
                });
                break;
            }
        }
        return channels;
    }
    protected List<FramePartWithReqId> FilterFrameParts(List<FramePartWithReqId> frameParts, DateTime from, DateTime to) {
        var result = new List<FramePartWithReqId>();
        for (var i = 0; i < frameParts.Count; i++) {
            var part = frameParts[i];
            // Both bounds are exclusive, so a part stamped exactly at from or to is left out.
            if (part.Link.timestmp > from && part.Link.timestmp < to) {
                result.Add(part);
            }
        }
        return result;
    }
    protected InteractiveSearchParams CreateInteractiveSearchParams(List<FramePartWithReqId> frameParts, CrossCameraTrackingStepSearchDirection direction,
      List<Guid> channelIds) {
        var from = this.startTime;
        var to = this.endTime;
        // PreviousPart searches the interval after endTime, and NextPart searches the interval
        // before startTime. Other directions keep [startTime, endTime]. Example: with a 5-minute
        // interval and endTime 10:00, PreviousPart gives 10:00–10:05.
        switch (direction) {
            case CrossCameraTrackingStepSearchDirection.PreviousPart:
                from = this.endTime;
                to = from + Constants.CrossCameraSearchInterval;
                break;
            case CrossCameraTrackingStepSearchDirection.NextPart:
                to = this.startTime;
                from = to - Constants.CrossCameraSearchInterval;
                break;
        }
        var searchParams = CreateSearchParams(from, to);
        searchParams.IndexatorParams = this.CreateIndexatorParams();
        searchParams.IndexatorParams.StrongSearch = true;
        searchParams.IndexatorParams.IsInterCameraSearch = true;
        var channelParams = this.BuildChannelParams(from, to, frameParts, channelIds);
        this.AdjustChannelTimes(from, to, channelParams, frameParts);
        searchParams.ChannelParams = channelParams;
        return searchParams;
    }
    private void InitializeDelayTable() {
        this.channelDelayTable = null;
        List<Plan> plans = null;
        if (RuntimeContext.Config != null) {
            plans = RuntimeContext.Config.Plans;
        }
        // Without plans the delay table stays null, which turns off all delay-based narrowing.
        if (plans == null) { return; }
        this.channelDelayTable = this.analyseSystemFactory.CreateSearchSession();
        this.channelDelayTable.Initialize(plans);
    }
    private void AdjustChannelTimes(DateTime from, DateTime to, List<InteractiveSearchChannelParams> channels, List<FramePartWithReqId> frameParts) {
        if (this.channelDelayTable == null) { return; }
        if (channels == null || channels.Count == 0 || frameParts == null || frameParts.Count == 0) {
            return;
        }
        DateTime lastBeforeTime;
        DateTime firstAfterTime;
        Guid firstAfterChannel;
        Guid lastBeforeChannel;
        // Takes the latest part at or before from and the earliest part at or after to, with their
        // channels, as reference points for the delay estimates.
        FindBoundaryParts(from, to, frameParts, out firstAfterTime, out lastBeforeTime, out firstAfterChannel, out lastBeforeChannel);
        this.ApplyStartDelays(from, lastBeforeTime, channels, lastBeforeChannel);
        this.ApplyEndDelays(firstAfterTime, to, channels, firstAfterChannel);
        // Re-sorts by start time after the delays shift windows. This can undo the front position
        // set by BuildChannelParams.
        if (channels.Count > 0) {
            channels.Sort((left, right) =>
              {
                  return left.FromTime.CompareTo(right.FromTime);
              });
        }
    }
    private static void FindBoundaryParts(
      DateTime from, DateTime to, List<FramePartWithReqId> frameParts, out DateTime firstAfterTime, out DateTime
      lastBeforeTime, out Guid firstAfterChannel, out Guid lastBeforeChannel) {
        // If no part lies at or before from, the time stays DateTime.MinValue and the channel
        // defaults to the first part's motion-frame channel. Likewise, with no part at or after
        // to, the time stays DateTime.MaxValue.
        lastBeforeChannel = ((IMotionFrame)frameParts[0].MotionObjectFrame).GetChannelId();
        lastBeforeTime = DateTime.MinValue;
        foreach (var part in frameParts) {
            // The comparison uses the motion frame's timestamp, but the stored value is the link's
            // timestamp.
            if (((IMotionFrame)part.MotionObjectFrame).GetTimestamp() > lastBeforeTime
              && part.Link.timestmp <= from) {
                lastBeforeTime = part.Link.timestmp;
                lastBeforeChannel = part.Link.srcid;
            }
        }
        firstAfterChannel = ((IMotionFrame)frameParts[0].MotionObjectFrame).GetChannelId();
        firstAfterTime = DateTime.MaxValue;
        foreach (var part in frameParts) {
            if (((IMotionFrame)part.MotionObjectFrame).GetTimestamp() < firstAfterTime
              && part.Link.timestmp >= to) {
                firstAfterTime = part.Link.timestmp;
                firstAfterChannel = part.Link.srcid;
            }
        }
    }
    /// <summary>
    /// For each channel with a known delay, the start moves to the later of from and partTime +
    /// delay. Example: from 10:00, reference part at 9:58, delay 5 minutes gives a start of 10:03.
    /// Channels without an estimate keep from.
    /// </summary>
    private void ApplyStartDelays(DateTime from, DateTime partTime, List<
      InteractiveSearchChannelParams> channels, Guid channelId) {
        var delays = this.channelDelayTable.EstimateDurations(channelId, partTime);
        for (var i = 0; i < channels.Count; i++) {
            var channelParams = channels[i];
            var channel = channelParams.Channel;
            TimeSpan delay;
            if (delays.TryGetValue(channel, out delay)) {
                if (from > partTime + delay) {
                    channelParams.FromTime = from;
                } else {
                    channelParams.FromTime = partTime + delay;
                }
            }
            // Writing the element back keeps the change even if the parameter type is a value
            // type.
            channels[i] = channelParams;
        }
    }
    /// <summary>
    /// The mirror of ApplyStartDelays. ToTime becomes the earlier of to and partTime - delay,
    /// measured back from the first part after the window. Example: to 10:05, part at 10:09, delay
    /// 2 minutes gives an end of 10:05.
    /// </summary>
    private void ApplyEndDelays(DateTime partTime, DateTime to, List<
      InteractiveSearchChannelParams> channels, Guid channelId) {
        var delays = this.channelDelayTable.EstimateDurations(channelId, partTime);
        for (var i = 0; i < channels.Count; i++) {
            var channelParams = channels[i];
            var channel = channelParams.Channel;
            TimeSpan delay;
            if (delays.TryGetValue(channel, out delay)) {
                if (partTime - delay > to) {
                    channelParams.ToTime = to;
                } else {
                    channelParams.ToTime = partTime - delay;
                }
            }
            channels[i] = channelParams;
        }
    }
    public event LinksCollectedHandler LinksCollected;
    /// <summary>
    /// Passes the source object's link, the gathered links and the links of the new items, then
    /// clears that same list. A handler that needs the gathered links later must copy them before
    /// it returns.
    /// </summary>
    private void RaiseLinksCollected(List<ExcludedObject> items) {
        if (this.LinksCollected != null && this.collectedLinks != null && this.collectedLinks.Count > 0
          && items != null && items.Count > 0) {
            // Every item must be a SearchFrameWrapper; any other ExcludedObject makes this cast
            // throw.
            var links = items.Select(item => ((SearchFrameWrapper)item).FramePart.Link).ToList();
            this.LinksCollected(
              ((SearchFrameWrapper)this.sourceObject).FramePart.Link,
              this.collectedLinks, links);
        }
        if (this.collectedLinks != null) {
            this.collectedLinks.Clear();
        } else {
            this.collectedLinks = new List<FramePartLink>();
        }
    }
    /// <summary>
    /// Null until the first call to RaiseLinksCollected. OnFramePartFound adds the links of found
    /// parts to it only while it exists.
    /// </summary>
    private List<FramePartLink> collectedLinks;
}
