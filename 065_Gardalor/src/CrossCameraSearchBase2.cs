/*
 * Runs one step of a cross-camera object search and passes on what it finds.
 * StartCrossCameraSearch turns seed parts and a step direction into InteractiveSearchParams: a
 * time range shifted from the previous step, one channel entry per source, and per-channel windows
 * narrowed by travel times from the fabric analysis. It then hands these to a coordinator built by
 * the subclass. Found parts come back through OnPartFound, which optionally records their links
 * and forwards wrapped parts to the part listeners. Status changes from the coordinator reach
 * ApplyCancelState, which sets the pending and cancelled flags read by callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;

/// <summary>
/// Subclasses supply the seed part, the indexator parameters built from the seeds, and the
/// coordinator that runs the search; this class owns the time and channel planning and the listener
/// plumbing.
/// </summary>
public abstract class CrossCameraSearchBase2 : AnalysedPart {
    private DateTime _resultFromTime;

    private DateTime _resultToTime;

    private Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStepSearchDirection _searchDirection;

    /// <summary>
    /// Channel ids grouped under a key Guid, read once from the settings in the constructor and
    /// passed unchanged to every coordinator.
    /// </summary>
    private readonly Dictionary<global::System.Guid, List<global::System.Guid>> _channelGroups;

    /// <summary>
    /// At most one coordinator is kept; StopActiveSearch closes it before a new one is started.
    /// </summary>
    private CrossCameraSearchCoordinator _activeSearch;

    /// <summary>
    /// Both pending flags are set to true at construction and at each search start; only
    /// ApplyCancelState clears them.
    /// </summary>
    private bool _isForwardPending;

    private bool _isPending;

    private bool _isCancelled;

    /// <summary>
    /// Null until InitializeFabricAnalysis runs; while null, AdjustChannelTimes leaves every
    /// channel on the full step range.
    /// </summary>
    private _xlQAY3calVSXJF86gNMbKoks2yV _fabricAnalysis;

    private readonly IEnumerable<Plan> _plans;

    private readonly SystemFabricAnalyser _analyseSystemFabric;

    /// <summary>
    /// Only RaisePartLinksReady creates this list, so OnPartFound records links only after a search
    /// started while PartLinksReady had a subscriber.
    /// </summary>
    private List<FramePartLink> _foundLinks;

    protected abstract FramePartWithReqId CreateSeedPart();
    protected abstract CrossCameraSearchCoordinator StartSearch(InteractiveSearchParams p0, Action<FramePartWithReqId> p1, _kvWEb7O1DrejSVK8U4juNNt0iuc p2, Dictionary<global::System.Guid, List<global::System.Guid>> p3);
    protected abstract IndexatorSearchParams BuildIndexatorParams(List<FramePartWithReqId> p0);

    public DateTime GetResultFromTime() {
        return this._resultFromTime;
    }

    public void SetResultFromTime(DateTime b) {
        this._resultFromTime = b;
    }

    public DateTime GetResultToTime() {
        return this._resultToTime;
    }

    public void SetResultToTime(DateTime b) {
        this._resultToTime = b;
    }

    public CrossCameraTrackingStepSearchDirection SearchDirection {
        get {
            return this._searchDirection;
        }
        set {
            this._searchDirection = value;
        }
    }

    public bool GetIsForwardPending() {
        return this._isForwardPending;
    }

    public bool GetIsPending() {
        return this._isPending;
    }

    public bool IsCancelled {
        get {
            return this._isCancelled;
        }
    }

    public _rCaivocd7Ai6EFC7x7OdHGVidjB GetSeedPart() {
        return new CrossCameraMotionWrapper(this.CreateSeedPart());
    }

    /// <summary>
    /// Returns the position that keeps b ordered by timestamp, assuming b is already sorted. With
    /// timestamps [1,3,5], s=4 gives 2, s=0 gives 0 and s=9 gives 3. With [1,3,3], s=3 gives 1,
    /// before the first equal item; with [3,5], s=3 gives 1, after it.
    /// </summary>
    public int FindInsertIndex(IList<_rCaivocd7Ai6EFC7x7OdHGVidjB> b, _rCaivocd7Ai6EFC7x7OdHGVidjB s) {
        int x = b.Count;
        if (x == 0) {
            return 0;
        }

        if (b[0].GetTimestamp() > s.GetTimestamp()) {
            return 0;
        }

        if (b[x - 1].GetTimestamp() < s.GetTimestamp()) {
            return x;
        }

        for (int y = 0; y < x - 1; y++) {
            if (b[y].GetTimestamp() <= s.GetTimestamp() && b[y + 1].GetTimestamp() >= s.GetTimestamp()) {
                return y + 1;
            }
        }

        return x;
    }

    /// <summary>
    /// Lock-free add: combines with the delegate just read and retries if another thread replaced
    /// the field in the meantime, so concurrent adds and removes are not lost.
    /// </summary>
    public void AddPartListener(Action<_rCaivocd7Ai6EFC7x7OdHGVidjB> b) {
        Action<_rCaivocd7Ai6EFC7x7OdHGVidjB> s = this._WHDwEyjjhH1jx9bM3jjeQQWZNfh;
        Action<_rCaivocd7Ai6EFC7x7OdHGVidjB> x;
        do {
            x = s;
            Action<_rCaivocd7Ai6EFC7x7OdHGVidjB> y = (Action<_rCaivocd7Ai6EFC7x7OdHGVidjB>)Delegate.Combine(x, b);
            s = Interlocked.CompareExchange(ref this._WHDwEyjjhH1jx9bM3jjeQQWZNfh, y, x);
        } while ((object)s != (object)x);
    }

    public void RemovePartListener(Action<_rCaivocd7Ai6EFC7x7OdHGVidjB> b) {
        Action<_rCaivocd7Ai6EFC7x7OdHGVidjB> s = this._WHDwEyjjhH1jx9bM3jjeQQWZNfh;
        Action<_rCaivocd7Ai6EFC7x7OdHGVidjB> x;
        do {
            x = s;
            Action<_rCaivocd7Ai6EFC7x7OdHGVidjB> y = (Action<_rCaivocd7Ai6EFC7x7OdHGVidjB>)Delegate.Remove(x, b);
            s = Interlocked.CompareExchange(ref this._WHDwEyjjhH1jx9bM3jjeQQWZNfh, y, x);
        } while ((object)s != (object)x);
    }

    /// <summary>
    /// Same compare-and-swap loop as AddPartListener, applied to the status handler chain that is
    /// also passed to each coordinator.
    /// </summary>
    public void AddStatusChangedHandler(_kvWEb7O1DrejSVK8U4juNNt0iuc b) {
        _kvWEb7O1DrejSVK8U4juNNt0iuc s = this._RKUb0MkF0QR1nfMJexD9QYqH3v8;
        _kvWEb7O1DrejSVK8U4juNNt0iuc x;
        do {
            x = s;
            _kvWEb7O1DrejSVK8U4juNNt0iuc y = (_kvWEb7O1DrejSVK8U4juNNt0iuc)Delegate.Combine(x, b);
            s = Interlocked.CompareExchange(ref this._RKUb0MkF0QR1nfMJexD9QYqH3v8, y, x);
        } while ((object)s != (object)x);
    }

    public void RemoveStatusChangedHandler(_kvWEb7O1DrejSVK8U4juNNt0iuc b) {
        _kvWEb7O1DrejSVK8U4juNNt0iuc s = this._RKUb0MkF0QR1nfMJexD9QYqH3v8;
        _kvWEb7O1DrejSVK8U4juNNt0iuc x;
        do {
            x = s;
            _kvWEb7O1DrejSVK8U4juNNt0iuc y = (_kvWEb7O1DrejSVK8U4juNNt0iuc)Delegate.Remove(x, b);
            s = Interlocked.CompareExchange(ref this._RKUb0MkF0QR1nfMJexD9QYqH3v8, y, x);
        } while ((object)s != (object)x);
    }

    /// <summary>
    /// Returns null when the setting flag is off, so callers must handle a missing summary.
    /// </summary>
    public FrameSummaryBase WrapPartIfEnabled(_rCaivocd7Ai6EFC7x7OdHGVidjB b) {
        if (!AppSettings._fTrnzWddqgZgbWSJIwb3JJdlG5m) {
            return null;
        }
        return new FrameLinkSummary(CrossCameraMotionWrapper.FromMotionObject(b));
    }

    /// <summary>
    /// Flattens every group into one list; an id listed under two keys appears twice.
    /// </summary>
    public List<global::System.Guid> GetAllChannelIds() {
        List<global::System.Guid> list = new List<global::System.Guid>();
        foreach (var item in this._channelGroups) {
            list.AddRange((IEnumerable<global::System.Guid>)item.Value);
        }
        return list;
    }

    /// <summary>
    /// Before the old search is closed, the links gathered so far are reported to PartLinksReady
    /// subscribers, or just discarded when there are none. Flags are then reset, and the new range
    /// is stored in the two time fields. The next BuildSearchParams call reads those fields, so
    /// each step continues from where this one left off.
    /// </summary>
    public virtual bool StartCrossCameraSearch(CrossCameraTrackingStepSearchDirection direction, List<_rCaivocd7Ai6EFC7x7OdHGVidjB> seedFramePartEvents, List<global::System.Guid> sourceIds) {
        if (this.PartLinksReady != null) {
            this.RaisePartLinksReady(seedFramePartEvents);
        }
        else if (this._foundLinks != null) {
            this._foundLinks.Clear();
        }
        this.StopActiveSearch();
        this._isForwardPending = true;
        this._isPending = true;
        this._isCancelled = false;
        InteractiveSearchParams interactiveSearchParams = this.BuildSearchParams(seedFramePartEvents.Select<_rCaivocd7Ai6EFC7x7OdHGVidjB, FramePartWithReqId>(CrossCameraMotionWrapper.FromMotionObject).ToList(), direction, sourceIds);
        this._vswPN7AYmAeThbQa6e5Sm9vEPwB = interactiveSearchParams.fromTime;
        this._FsywDc6R1pc0QEnY9vB8dDNCPDb = interactiveSearchParams.toTime;
        this.SearchDirection = direction;
        // The status handler chain passed here includes ApplyCancelState, registered in the
        // constructor, so the coordinator's status reports update this object's flags.
        this._activeSearch = this.StartSearch(interactiveSearchParams, new Action<FramePartWithReqId>(this.OnPartFound), this._RKUb0MkF0QR1nfMJexD9QYqH3v8, this._channelGroups);
        this._activeSearch.StartServerSearches();
        return true;
    }

    public void StopActiveSearch() {
        if (this._activeSearch != null) {
            this._activeSearch.Close();
            this._activeSearch = null;
        }
    }

    /// <summary>
    /// Any status change first marks both flags pending. On cancellation, a Singular step clears
    /// only the forward flag and an Untill step clears only the general flag. Any other direction
    /// leaves both pending even when cancelled.
    /// </summary>
    protected virtual void ApplyCancelState(bool b) {
        this._isCancelled = b;
        this._isPending = true;
        this._isForwardPending = true;
        if (b) {
            CrossCameraTrackingStepSearchDirection searchDirection = this.SearchDirection;
            if (searchDirection != CrossCameraTrackingStepSearchDirection.Singular) {
                if (searchDirection == CrossCameraTrackingStepSearchDirection.Untill) {
                    this._isPending = false;
                }
            }
            else {
                this._isForwardPending = false;
            }
        }
    }

    /// <summary>
    /// Fails fast on any null argument. The handler registered last ties coordinator status reports
    /// to the flags above.
    /// </summary>
    protected CrossCameraSearchBase2(IEnumerable<Plan> plans, SystemFabricAnalyser analyseSystemFabric, AnalysisContext settings) {
        if (plans == null) {
            throw new ArgumentNullException("plans");
        }
        if (analyseSystemFabric == null) {
            throw new ArgumentNullException("analyseSystemFabric");
        }
        if (settings == null) {
            throw new ArgumentNullException("settings");
        }
        this._plans = plans;
        this._analyseSystemFabric = analyseSystemFabric;
        this._channelGroups = settings._f2XakyFcH176mLrUrXIoO8y1WCm();
        this.InitializeFabricAnalysis();
        this._isForwardPending = true;
        this._isPending = true;
        this._isCancelled = false;
        this.AddStatusChangedHandler(new _kvWEb7O1DrejSVK8U4juNNt0iuc(this.ApplyCancelState));
    }

    /// <summary>
    /// Parts with no link are still forwarded to listeners but are not recorded. The handler is
    /// copied to a local first, so a listener removed on another thread between the check and the
    /// call cannot cause a null call.
    /// </summary>
    protected void OnPartFound(FramePartWithReqId b) {
        if (this._foundLinks != null && b != null && b.Link != null) {
            this._foundLinks.Add(b.Link);
        }
        Action<_rCaivocd7Ai6EFC7x7OdHGVidjB> handler = this._WHDwEyjjhH1jx9bM3jjeQQWZNfh;
        if (handler != null) {
            handler(new CrossCameraMotionWrapper(b));
        }
    }

    /// <summary>
    /// The region is the unit rectangle at the origin, so no spatial restriction is applied beyond
    /// what the other default arguments set.
    /// </summary>
    private static InteractiveSearchParams CreateDefaultSearchParams(DateTime fromTime, DateTime toTime) {
        global::System.Windows.Rect region = new global::System.Windows.Rect(0.0, 0.0, 1.0, 1.0);
        return new InteractiveSearchParams(default(global::Gardalor.Archiving.FramePartType), fromTime, toTime, region, 0.0, 1.0, 0.0, 1.0, 10000, null, null, true, true, null, null);
    }

    /// <summary>
    /// Gives each source the full step range, then moves one channel to the front. That is the
    /// source of the last seed whose timestamp falls inside the range shifted back by the window,
    /// or the first seed's source if none does. The fallback reads framePartBuffers[0], so at least
    /// one seed is required. If the chosen source is not in sourceIds, the order stays as given.
    /// </summary>
    protected List<InteractiveSearchChannelParams> BuildChannelParams(DateTime localFrom, DateTime localTo, List<FramePartWithReqId> framePartBuffers, List<global::System.Guid> sourceIds) {
        List<InteractiveSearchChannelParams> list = sourceIds.Select(delegate(global::System.Guid s) {
            return new InteractiveSearchChannelParams {
                Channel = s,
                FromTime = localFrom,
                ToTime = localTo
            };
        }).ToList<InteractiveSearchChannelParams>();
        DateTime dateTime = localFrom - FrameTimeSettings._KVZN4tI9RtmZbqPARsZeqkeGQv9;
        DateTime dateTime2 = localTo - FrameTimeSettings._KVZN4tI9RtmZbqPARsZeqkeGQv9;
        List<FramePartWithReqId> list2 = this.FilterPartsByTime(framePartBuffers, dateTime, dateTime2);
        global::System.Guid guid = (list2.Count == 0) ? ((Gardalor.Archiving.FrameLink)framePartBuffers[0].Link).srcid : ((Gardalor.Archiving.FrameLink)list2[list2.Count - 1].Link).srcid;
        for (int i = 0; i < list.Count; i++) {
            InteractiveSearchChannelParams interactiveSearchChannelParams = list[i];
            if (interactiveSearchChannelParams.Channel.Equals(guid)) {
                list.RemoveAt(i);
                list.Insert(0, new InteractiveSearchChannelParams {
                    Channel = guid,
                    FromTime = localFrom,
                    ToTime = localTo
                });
                break;
            }
        }
        return list;
    }

    /// <summary>
    /// Both bounds are exclusive, and the result keeps the input order; a part stamped exactly at
    /// taskFromTime is dropped.
    /// </summary>
    protected List<FramePartWithReqId> FilterPartsByTime(List<FramePartWithReqId> items, DateTime taskFromTime, DateTime taskToTime) {
        List<FramePartWithReqId> list = new List<FramePartWithReqId>();
        for (int i = 0; i < items.Count; i++) {
            FramePartWithReqId framePartWithReqId = items[i];
            if (((Gardalor.Archiving.FrameLink)framePartWithReqId.Link).timestmp > taskFromTime && ((Gardalor.Archiving.FrameLink)framePartWithReqId.Link).timestmp < taskToTime) {
                list.Add(framePartWithReqId);
            }
        }
        return list;
    }

    /// <summary>
    /// The range depends on direction, with W the window setting. If the last step covered 10:00 to
    /// 10:05, Singular searches from 10:05 to 10:05+W and Untill from 10:00-W to 10:00. Any other
    /// direction reuses 10:00 to 10:05.
    /// </summary>
    protected InteractiveSearchParams BuildSearchParams(List<FramePartWithReqId> seedFramePartBuffers, CrossCameraTrackingStepSearchDirection direction, List<global::System.Guid> sourceIds) {
        DateTime fromTime = this._vswPN7AYmAeThbQa6e5Sm9vEPwB;
        DateTime toTime = this._FsywDc6R1pc0QEnY9vB8dDNCPDb;
        if (direction == CrossCameraTrackingStepSearchDirection.Singular) {
            fromTime = this._FsywDc6R1pc0QEnY9vB8dDNCPDb;
            toTime = fromTime + FrameTimeSettings._KVZN4tI9RtmZbqPARsZeqkeGQv9;
        }
        else if (direction == CrossCameraTrackingStepSearchDirection.Untill) {
            toTime = this._vswPN7AYmAeThbQa6e5Sm9vEPwB;
            fromTime = toTime - FrameTimeSettings._KVZN4tI9RtmZbqPARsZeqkeGQv9;
        }
        InteractiveSearchParams interactiveSearchParams = CreateDefaultSearchParams(fromTime, toTime);
        // BuildIndexatorParams must return a non-null object, because its flags are set right
        // after.
        interactiveSearchParams.IndexatorParams = this.BuildIndexatorParams(seedFramePartBuffers);
        interactiveSearchParams.IndexatorParams.StrongSearch = true;
        interactiveSearchParams.IndexatorParams.IsInterCameraSearch = true;
        List<InteractiveSearchChannelParams> list = this.BuildChannelParams(fromTime, toTime, seedFramePartBuffers, sourceIds);
        // Runs after the front reordering in BuildChannelParams and may sort that order away.
        this.AdjustChannelTimes(fromTime, toTime, list, seedFramePartBuffers);
        interactiveSearchParams.ChannelParams = list;
        return interactiveSearchParams;
    }

    /// <summary>
    /// The plans are copied into a list for Initialize, so later changes to the source enumerable
    /// do not reach the analysis.
    /// </summary>
    private void InitializeFabricAnalysis() {
        this._fabricAnalysis = null;
        if (this._plans == null) {
            return;
        }
        this._fabricAnalysis = this._analyseSystemFabric._tnQDzgEjOqA6foTmDvyWj70oR7W();
        this._fabricAnalysis.Initialize(this._plans.ToList<Plan>());
    }

    /// <summary>
    /// Narrows each channel's window using the seeds nearest the range edges. Starts are moved
    /// later by travel time from the last seed at or before localFrom, and ends moved earlier from
    /// the first seed at or after localTo. The list is then ordered by start time.
    /// </summary>
    private void AdjustChannelTimes(DateTime localFrom, DateTime localTo, List<InteractiveSearchChannelParams> channelSearchParams, List<FramePartWithReqId> framePartBuffers) {
        if (this._fabricAnalysis == null) {
            return;
        }
        if (channelSearchParams == null || channelSearchParams.Count == 0 || framePartBuffers == null || framePartBuffers.Count == 0) {
            return;
        }
        global::System.Guid guid;
        DateTime dateTime;
        global::System.Guid guid2;
        DateTime realtime;
        CrossCameraSearchBase2.FindNearestSources(localFrom, localTo, framePartBuffers, out dateTime, out realtime, out guid, out guid2);
        this.AdjustFromTimes(localFrom, realtime, channelSearchParams, guid2);
        this.AdjustToTimes(dateTime, localTo, channelSearchParams, guid);
        if (channelSearchParams.Count > 0) {
            // List.Sort is not stable, so channels with equal FromTime may swap places, including
            // the one BuildChannelParams put first.
            channelSearchParams.Sort(delegate(InteractiveSearchChannelParams n, InteractiveSearchChannelParams o) {
                return n.FromTime.CompareTo(o.FromTime);
            });
        }
    }

    /// <summary>
    /// srcFromTime becomes the latest seed timestamp at or before localFrom, and srcToTime the
    /// earliest at or after localTo. If no seed qualifies, the time stays MinValue or MaxValue and
    /// the id falls back to the first seed's source.
    /// </summary>
    private static void FindNearestSources(DateTime localFrom, DateTime localTo, List<FramePartWithReqId> items, out DateTime srcToTime, out DateTime srcFromTime, out global::System.Guid srcToId, out global::System.Guid srcFromId) {
        srcFromId = ((Gardalor.Archiving.FrameLink)items[0].Link).srcid;
        srcFromTime = DateTime.MinValue;
        foreach (FramePartWithReqId framePartWithReqId in items) {
            if (((Gardalor.Archiving.FrameLink)framePartWithReqId.Link).timestmp > srcFromTime && ((Gardalor.Archiving.FrameLink)framePartWithReqId.Link).timestmp <= localFrom) {
                srcFromTime = ((Gardalor.Archiving.FrameLink)framePartWithReqId.Link).timestmp;
                srcFromId = ((Gardalor.Archiving.FrameLink)framePartWithReqId.Link).srcid;
            }
        }
        srcToId = ((Gardalor.Archiving.FrameLink)items[0].Link).srcid;
        srcToTime = DateTime.MaxValue;
        foreach (FramePartWithReqId framePartWithReqId2 in items) {
            if (((Gardalor.Archiving.FrameLink)framePartWithReqId2.Link).timestmp < srcToTime && ((Gardalor.Archiving.FrameLink)framePartWithReqId2.Link).timestmp >= localTo) {
                srcToTime = ((Gardalor.Archiving.FrameLink)framePartWithReqId2.Link).timestmp;
                srcToId = ((Gardalor.Archiving.FrameLink)framePartWithReqId2.Link).srcid;
            }
        }
    }

    /// <summary>
    /// Here localTo carries the nearest earlier seed time, not the range end. FromTime becomes the
    /// later of localFrom and seed time plus the channel's span. With localFrom 10:00, seed 09:58
    /// and a 3-minute span, the start becomes 10:01; with a 1-minute span it stays 10:00. Channels
    /// missing from the returned list keep their times.
    /// </summary>
    private void AdjustFromTimes(DateTime localFrom, DateTime localTo, List<InteractiveSearchChannelParams> channelSearchParams, global::System.Guid framePartCameraId) {
        SortedList<global::System.Guid, TimeSpan> sortedList = this._fabricAnalysis._0a5BL0tMTZLfyKdrOCsRAl6nPXbA(framePartCameraId, localTo);
        for (int i = 0; i < channelSearchParams.Count; i++) {
            InteractiveSearchChannelParams interactiveSearchChannelParams = channelSearchParams[i];
            global::System.Guid channel;
            TimeSpan timeSpan;
            if (sortedList.TryGetValue(channel = interactiveSearchChannelParams.Channel, out timeSpan)) {
                DateTime dateTime = localTo + timeSpan;
                if (localFrom > dateTime) {
                    interactiveSearchChannelParams.FromTime = localFrom;
                }
                else {
                    interactiveSearchChannelParams.FromTime = dateTime;
                }
            }

            // Writing the element back is what keeps the change if the channel parameter type is a
            // value type.
            channelSearchParams[i] = interactiveSearchChannelParams;
        }
    }

    /// <summary>
    /// Here localFrom carries the nearest later seed time. ToTime becomes the earlier of localTo
    /// and seed time minus the span. With seed 10:07, localTo 10:05 and a 1-minute span, the end
    /// stays 10:05; with a 3-minute span it becomes 10:04.
    /// </summary>
    private void AdjustToTimes(DateTime localFrom, DateTime localTo, List<InteractiveSearchChannelParams> channelSearchParams, global::System.Guid framePartCameraId) {
        SortedList<global::System.Guid, TimeSpan> sortedList = this._fabricAnalysis._0a5BL0tMTZLfyKdrOCsRAl6nPXbA(framePartCameraId, localFrom);
        for (int i = 0; i < channelSearchParams.Count; i++) {
            InteractiveSearchChannelParams interactiveSearchChannelParams = channelSearchParams[i];
            global::System.Guid channel;
            TimeSpan timeSpan;
            if (sortedList.TryGetValue(channel = interactiveSearchChannelParams.Channel, out timeSpan)) {
                DateTime val = localFrom - timeSpan;
                if (val > localTo) {
                    interactiveSearchChannelParams.ToTime = localTo;
                }
                else {
                    interactiveSearchChannelParams.ToTime = val;
                }
            }

            channelSearchParams[i] = interactiveSearchChannelParams;
        }
    }

    public event PartChangedHandler PartLinksReady;
    /// <summary>
    /// Reports the links of the stored wrapped part, the links collected since the last start, and
    /// the seed links, but only when both lists are non-empty. The collection is then cleared, or
    /// created on first use, which is what enables recording in OnPartFound.
    /// </summary>
    private void RaisePartLinksReady(List<_rCaivocd7Ai6EFC7x7OdHGVidjB> seedFramePartEvents) {
        if (this.PartLinksReady != null && this._foundLinks != null && this._foundLinks.Count > 0 && seedFramePartEvents != null && seedFramePartEvents.Count > 0) {
            List<FramePartLink> seedFramePartLinks = seedFramePartEvents.Select((_rCaivocd7Ai6EFC7x7OdHGVidjB x) => (x as CrossCameraMotionWrapper).FramePart.Link).ToList<FramePartLink>();
            this.PartLinksReady.Invoke((this._8bWMVPHWaGoSDFii1JrDRPfeU6l as CrossCameraMotionWrapper).FramePart.Link, this._foundLinks, seedFramePartLinks);
        }
        if (this._foundLinks != null) {
            this._foundLinks.Clear();
            return;
        }
        this._foundLinks = new List<FramePartLink>();
    }
}
