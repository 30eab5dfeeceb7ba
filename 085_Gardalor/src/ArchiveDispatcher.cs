/*
 * Routes archive events to four FrequencyDbManager stores and fans searches out across the
 * archive's logical drive parts. AddEvent writes the number-keyed record to the store picked by
 * the event type's configured frequency and the time-keyed record to the unified store, or to
 * both. Each Find method walks the parts returned by IArchiveMaintenance, forward or backward. It
 * skips parts outside the requested time range, queries the matching store per part, merges and
 * sorts the partial results, and then applies offset and count limits. Open must run before use,
 * and Restart closes every store before reopening them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Search;

public class ArchiveDispatcher
{
    /// <summary>
    /// Queue lengths of each store, captured at the end of every AddEvent that gets past the
    /// archive-id check; being static, they are shared by all dispatcher instances.
    /// </summary>
    public static int LastFdb2Count;
    public static int LastFdb1Count;
    public static int LastFdb0Count;
    public static int LastFdbUCount;

    /// <summary>
    /// Supplies archive ids, drive configs and the ordered list of logical drive parts; all four
    /// stores are built over the same instance.
    /// </summary>
    private readonly IArchiveMaintenance _maintenance;

    private readonly FrequencyDbManager _fdb0;
    private readonly FrequencyDbManager _fdb1;
    private readonly FrequencyDbManager _fdb2;
    /// <summary>
    /// The unified store: AddEvent sends it time-sorted records, and FindUnifiedLogEvents queries
    /// only this store.
    /// </summary>
    private readonly FrequencyDbManager _fdbU;

    /// <summary>
    /// Maps an event type's configured frequency to its store: OnChannelSecond goes to FDB2,
    /// OnChannelMinute to FDB1, and any other value to FDB0.
    /// </summary>
    private FrequencyDbManager GetFbDbManager(EventGenerationFrequency frequency)
    {
        return frequency == EventGenerationFrequency.OnChannelSecond
            ? _fdb2
            : (frequency == EventGenerationFrequency.OnChannelMinute ? _fdb1 : _fdb0);
    }

    private FrequencyDbManager GetFbDbUManager()
    {
        return _fdbU;
    }

    /// <summary>
    /// Three-state summary of the stores: null if any store reference is null, true if any store
    /// reports busy or overloaded as true, false if none is true and at least one flag is false,
    /// and null when every flag is null.
    /// </summary>
    public bool? IsBusy
    {
        get
        {
            lock (this)
            {
                FrequencyDbManager fdb0 = _fdb0;
                FrequencyDbManager fdb1 = _fdb1;
                FrequencyDbManager fdb2 = _fdb2;
                FrequencyDbManager fdbU = _fdbU;

                if (fdb0 == null || fdb1 == null || fdb2 == null || fdbU == null)
                    return null;
                if (fdb0.IsBusy == true || fdb1.IsBusy == true
                    || fdb2.IsBusy == true || fdbU.IsBusy == true
                    || fdb0.IsOverloaded == true || fdb1.IsOverloaded == true
                    || fdb2.IsOverloaded == true || fdbU.IsOverloaded == true)
                    return true;
                // Reached only when no flag is true, so a single explicit false here is enough to
                // report the dispatcher as idle.
                if (fdb0.IsBusy == false || fdb1.IsBusy == false
                    || fdb2.IsBusy == false || fdbU.IsBusy == false
                    || fdb0.IsOverloaded == false || fdb1.IsOverloaded == false
                    || fdb2.IsOverloaded == false || fdbU.IsOverloaded == false)
                    return false;
                return null;
            }
        }
    }

    private readonly object _syncRoot = new object();

    /// <summary>
    /// The four stores share one maintenance object and config and differ only by name and by
    /// IntervalMultiplier, which FDB1 and FDBU set to 3 while FDB0 and FDB2 keep their default.
    /// </summary>
    public ArchiveDispatcher(IArchiveMaintenance maintenance, ArchiveConfig config)
    {
        lock (_syncRoot)
            _maintenance = maintenance;
        _fdb0 = new FrequencyDbManager(_maintenance, config, "FDB0");
        _fdb1 = new FrequencyDbManager(_maintenance, config, "FDB1"){IntervalMultiplier = 3};
        _fdb2 = new FrequencyDbManager(_maintenance, config, "FDB2");
        _fdbU = new FrequencyDbManager(_maintenance, config, "FDBU"){IntervalMultiplier = 3};
    }

    public void Open()
    {
        _fdb0.Open();
        _fdb1.Open();
        _fdb2.Open();
        _fdbU.Open();
    }

    public void Close()
    {
        _fdb0.Close();
        _fdb1.Close();
        _fdb2.Close();
        _fdbU.Close();
    }

    /// <summary>
    /// Every store is closed first, so none stays open while another restarts. The restarts then
    /// short-circuit: if FDB0 fails, FDB1, FDB2 and FDBU stay closed and the method returns false.
    /// </summary>
    public bool Restart(int mode)
    {
        _fdb0.Close();
        _fdb1.Close();
        _fdb2.Close();
        _fdbU.Close();
        return _fdb0.Restart(mode)
            && _fdb1.Restart(mode)
            && _fdb2.Restart(mode)
            && _fdbU.Restart(mode);
    }

    /// <summary>
    /// All four ready events are obtained before any waiting begins. Each wait allows up to 30
    /// seconds in turn, so a slow start can take up to 120 seconds in total. The first timeout
    /// returns false, and the remaining stores are not waited for.
    /// </summary>
    public bool WaitForReady()
    {
        ManualResetEvent ready0 = _fdb0.WaitForReady();
        ManualResetEvent ready1 = _fdb1.WaitForReady();
        ManualResetEvent ready2 = _fdb2.WaitForReady();
        ManualResetEvent readyU = _fdbU.WaitForReady();
        return
            ready0.WaitOne(30 * 1000)
                && ready1.WaitOne(30 * 1000)
                && ready2.WaitOne(30 * 1000)
                && readyU.WaitOne(30 * 1000);
    }

    /// <summary>
    /// A record is saved only when the archive id is non-empty, a drive config exists for it, and
    /// the event type has a description. The save mode then picks the targets: ByNumber writes to
    /// the frequency store, ByEventTime writes to FDBU, and ByNumberAndEventTime writes to both.
    /// </summary>
    public void AddEvent(DateTime time, ArchiveItem item, ArchiveTypes archiveType)
    {
        Guid fLDId;

        fLDId = _maintenance.CreateArchiveId(time, false, archiveType);
        // An empty id means no archive location was created, so the event is dropped and the queue
        // counters below are not refreshed.
        if (fLDId == Guid.Empty)
            return;

        // Every record built below is created from the item, so the drive id must be stamped on
        // the item first.
        item.LogicDriveId = fLDId;

        if (_maintenance.GetDriveConfig(fLDId) != null
            &&
            SystemConfigProvider.GetConfig().EventDescriptions.ContainsKey(item.GetEventTypeId()))
        {
            ArchiveItem fevent;
            if (item.SaveMode == EventSaveMode.ByNumberAndEventTime || item.SaveMode == EventSaveMode.ByNumber)
            {
                fevent = EventRecordFactory.CreateTableEvent(item);
                GetFbDbManager(SystemConfigProvider.GetConfig().EventDescriptions[item.GetEventTypeId()].Frequency)
                        .AddEvent(fevent);
            }
            if (item.SaveMode == EventSaveMode.ByNumberAndEventTime || item.SaveMode == EventSaveMode.ByEventTime)
            {
                fevent = EventRecordFactory.CreateTableEventSortedByTime(item);
                GetFbDbUManager().AddEvent(fevent);
            }
        }
        // Refreshed even when the config check above skipped the save, so the values reflect the
        // current queues rather than this event.
        LastFdb2Count = _fdb2.QueueCount;
        LastFdb1Count = _fdb1.QueueCount;
        LastFdb0Count = _fdb0.QueueCount;
        LastFdbUCount = _fdbU.QueueCount;
    }

    /// <summary>
    /// Returns one page of unified-log events. Offset and Limit are applied only after results from
    /// all parts are merged, so every part is queried for Offset + Limit events. For example, with
    /// Offset 10 and Limit 5, each part is asked for 15 events, the merged list loses its first 10,
    /// and at most 5 remain.
    /// </summary>
    public int FindUnifiedLogEvents(FindUnifiedLogEventsOptions options, out List<IArchiveEventWithInitiator> events)
    {
        events = new List<IArchiveEventWithInitiator>();
        try
        {
            List<ArchiveLogicDrivePart> list = _maintenance.GetDriveParts(options.ArchiveType);

            // limit counts down the events still needed for the page window; once it reaches zero,
            // later parts are queried only if they can still hold events that sort inside the
            // collected window.
            for (int i = 0, limit = options.Limit + options.Offset; i < list.Count; i++)
            {
                try
                {
                    // Backward searches walk the part list from its end, so the newest-first order
                    // depends on the list already being ordered by time.
                    ArchiveLogicDrivePart ald = options.IsSearchFromBegin ? list[i] : list[list.Count - i - 1];
                    // A part is skipped when its time span lies wholly outside the requested
                    // range; a part with an unknown finish or start time is skipped whenever the
                    // corresponding bound is set.
                    if (options.StartTime != null)
                        if (ald.FinishTime == null || ald.FinishTime.Value < options.StartTime.Value)
                            continue;

                    if (options.FinishTime != null)
                        if (ald.StartTime == null || ald.StartTime.Value > options.FinishTime.Value)
                            continue;

                    // When searching forward with the window already filled, a part that starts
                    // after the last collected event cannot contribute earlier events and is
                    // skipped.
                    if (limit <= 0 && options.IsSearchFromBegin && events.Last() != null && events.Last().RawEvent != null && events.Last().RawEvent.EventTime < ald.StartTime)
                        continue;
                    if (limit <= 0 && !options.IsSearchFromBegin && events.First() != null && events.First().RawEvent != null && events.First().RawEvent.EventTime > ald.FinishTime)
                        continue;

                    // The per-part query always uses offset 0 and the full Offset + Limit count,
                    // because the page offset only has meaning after all parts are merged.
                    FindUnifiedLogEventsOptions opt = new FindUnifiedLogEventsOptions(options.SelectedChannels, options.SelectedCategories, options.SelectedEventTypes,
                        options.StartTime, options.FinishTime, options.SelectedInitiatorTypes, options.SelectedInitiators, 
                        options.IsSearchFromBegin, 0, options.Offset + options.Limit, options.Comment, options.ArchiveType);
                    List<CoreEvent> ev;
                    int cnt = GetFbDbUManager().FindUnifiedLogEvents(ald.Id, opt, out ev);
                    if (cnt <= 0 || ev == null) continue;
                    limit -= cnt;

                    // Forward results are kept in the elements' default sort order; backward
                    // results are prepended, sorted, then reversed, which yields descending order.
                    if (opt.IsSearchFromBegin)
                    {
                        events.AddRange(ev);
                        events.Sort();
                    }
                    else
                    {
                        events.InsertRange(0, ev);
                        events.Sort();
                        events.Reverse();
                    }
                }
                catch (Exception ex)
                {
                    // An error in one part is logged, and the loop continues with the next part,
                    // so one unreadable part does not abort the search.
                    ArchiveLog.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            ArchiveLog.LogException(ex, "");
        }

        // Applies the page offset to the merged list. If fewer events exist than the offset, the
        // page is empty.
        if (options.Offset > 0)

            if (events.Count < options.Offset)
                events.Clear();
            else
                events.RemoveRange(0, options.Offset);

        if (events.Count > options.Limit)
            events.RemoveRange(options.Limit, events.Count - options.Limit);

        return events.Count;
    }

    /// <summary>
    /// Works like FindUnifiedLogEvents, but queries the store chosen by the configured frequency of
    /// the single selected event type instead of the unified store. The same Offset + Limit window
    /// is requested per part and trimmed after merging.
    /// </summary>
    public int FindSpecialEvents(FindSpecialEventsOptions options, out List<IArchiveEvent> events)
    {
        events = new List<IArchiveEvent>();
        try
        {
            List<ArchiveLogicDrivePart> list = _maintenance.GetDriveParts(options.ArchiveType);

            for (int i = 0, limit = options.Limit + options.Offset; i < list.Count; i++)
            {
                try
                {
                    ArchiveLogicDrivePart ald;
                    if (options.IsSearchFromBegin)
                        ald = list[i];
                    else
                        ald = list[list.Count - i - 1];

                    if (options.StartTime != null)
                        if (ald.FinishTime == null || ald.FinishTime.Value < options.StartTime.Value)
                            continue;

                    if (options.FinishTime != null)
                        if (ald.StartTime == null || ald.StartTime.Value > options.FinishTime.Value)
                            continue;

                    if (limit <= 0 && options.IsSearchFromBegin && events.Last() != null && events.Last().RawEvent != null && events.Last().RawEvent.EventTime < ald.StartTime)
                        continue;
                    if (limit <= 0 && !options.IsSearchFromBegin && events.First() != null && events.First().RawEvent != null && events.First().RawEvent.EventTime > ald.FinishTime)
                        continue;

                    var opt = new FindSpecialEventsOptions(options.SelectedChannels, options.SelectedEventTypeId, options.SelectedCategories,
                        options.StartTime, options.FinishTime, options.IsSearchFromBegin, 0, options.Limit + options.Offset, options.Comment, options.ArchiveType, options.QueryOptions);
                    List<CoreEvent> ev;
                    // The event type lookup indexes the description dictionary directly, so an
                    // undescribed type throws inside the per-part try and that part yields
                    // nothing.
                    int cnt = GetFbDbManager(SystemConfigProvider.GetConfig().EventDescriptions[options.SelectedEventTypeId].Frequency)
                              .FindSpecialEvents(ald.Id, opt, out ev);
                    if (cnt <= 0 || ev == null) continue;
                    limit -= cnt;
                    if (options.IsSearchFromBegin)
                    {
                        events.AddRange(ev);
                        events.Sort();
                    }
                    else
                    {
                        events.InsertRange(0, ev);
                        events.Sort();
                        events.Reverse();
                    }
                }
                catch (Exception ex)
                {
                    ArchiveLog.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            ArchiveLog.LogException(ex, "");
        }

        if (options.Offset > 0)

            if (events.Count < options.Offset)
                events.Clear();
            else
                events.RemoveRange(0, options.Offset);

        if (events.Count > options.Limit)
            events.RemoveRange(options.Limit, events.Count - options.Limit);

        return events.Count;
    }

    /// <summary>
    /// Finds the single link closest to the given time: the earliest one when searching forward,
    /// and the latest one when searching backward. Parts are examined across all archive types, and
    /// the store is chosen by the frequency configured for OldArchiveLinksEvent.
    /// </summary>
    public bool TryFindLink(Guid channelId, Guid streamId, DateTime time, bool forward, FrameTypes frameType, out DbLink link)
    {
        link = null;
        try
        {
            List<ArchiveLogicDrivePart> list = _maintenance.GetDriveParts();

            for (int j = 0, limit = 1; j < list.Count; j++)
            {
                try
                {
                    ArchiveLogicDrivePart ald;
                    if (forward)
                        ald = list[j];
                    else
                        ald =  list[list.Count - j - 1];

                    // Forward searches need a part that finishes at or after the time; backward
                    // searches need a part that starts at or before it. The other edge of the part
                    // is not checked.
                    if (forward)
                        if (ald.FinishTime == null || ald.FinishTime.Value < time)
                            continue;

                    if (!forward)
                        if (ald.StartTime == null || ald.StartTime.Value > time)
                            continue;

                    // After the first hit, limit is 0, and parts lying wholly beyond the found
                    // link in the search direction are skipped; parts that may hold a closer link
                    // are still queried.
                    if (limit <= 0 && link != null && forward &&  link.timestmp < ald.StartTime)
                        continue;
                    if (limit <= 0 && link != null && !forward && link.timestmp > ald.FinishTime)
                        continue;

                    DbLink rr;
                    if (!GetFbDbManager(SystemConfigProvider.GetConfig().EventDescriptions[typeof(OldArchiveLinksEvent).GUID].Frequency)
                        .TryFindLink(ald.LogicDriveId, ald.Id, channelId, streamId, time, forward, frameType, out rr) || rr == null)
                        continue;

                    limit--;
                    if (link == null)
                        link = rr;
                    else
                    {
                        // For example, searching forward from 12:00 with candidates at 12:05 and
                        // 12:02 keeps 12:02; searching backward keeps whichever timestamp is
                        // later.
                        if (forward)
                        {
                            if (rr.timestmp < link.timestmp)
                                link = rr;
                        }
                        else
                        {
                            if (rr.timestmp > link.timestmp)
                                link = rr;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ArchiveLog.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            ArchiveLog.LogException(ex, "");
        }

        return link != null;
    }

    /// <summary>
    /// Collects up to count links from every overlapping part. Each part is asked for the full
    /// count, and the merged list is trimmed at the end.
    /// </summary>
    public int FindLinks(Guid channelId, Guid streamId, DateTime time, bool forward, int count, FrameTypes frameType, out List<DbLink> links)
    {
        links = new List<DbLink>();
        try
        {
            List<ArchiveLogicDrivePart> list = _maintenance.GetDriveParts();

            for (int j = 0, limit = count; j < list.Count; j++)
            {
                try
                {
                    ArchiveLogicDrivePart ald = forward ? list[j] : list[list.Count - j - 1];

                    if (forward)
                        if (ald.FinishTime == null || ald.FinishTime.Value < time)
                            continue;

                    if (!forward)
                        if (ald.StartTime == null || ald.StartTime.Value > time)
                            continue;

                    if (limit <= 0 && forward && links.Last() != null && links.Last().timestmp < ald.StartTime)
                        continue;
                    if (limit <= 0 && !forward && links.Last() != null && links.Last().timestmp > ald.FinishTime)
                        continue;

                    List<DbLink> ll;
                    int cnt = GetFbDbManager(SystemConfigProvider.GetConfig().EventDescriptions[typeof(OldArchiveLinksEvent).GUID].Frequency)
                              .FindLinks(ald.LogicDriveId, ald.Id, channelId, streamId, time, forward, count, frameType, out ll);
                    if (cnt <= 0 || ll == null) continue;

                    limit -= cnt;
                    links.AddRange(ll);
                    // Null entries sort first in both directions; the backward comparer swaps its
                    // parameters, so non-null links run from newest to oldest.
                    if (forward)
                        links.Sort((f1, f2) => { return f1 == null || f2 == null ? (f1 == null ? -1 : 1) : DateTime.Compare(f1.timestmp, f2.timestmp); });
                    else
                        links.Sort((f2, f1) => { return f1 == null || f2 == null ? (f1 == null ? -1 : 1) : DateTime.Compare(f1.timestmp, f2.timestmp); });
                }
                catch (Exception ex)
                {
                    ArchiveLog.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            ArchiveLog.LogException(ex, "");
        }

        if (links.Count > count)
            links.RemoveRange(count, links.Count - count);

        return links.Count;
    }

    /// <summary>
    /// Always walks parts in list order and keeps only those whose span overlaps [from, to].
    /// Fragments are sorted ascending by their begin-link timestamp, with null fragments or
    /// fragments without a begin link first, and the list is cut to count.
    /// </summary>
    public int FindVideoFragments(Guid channelId, Guid streamId, DateTime from, DateTime to, int count, out VideoFragment[] fragments)
    {
        List<VideoFragment> l = new List<VideoFragment>();
        try
        {
            List<ArchiveLogicDrivePart> list = _maintenance.GetDriveParts();

            for (int j = 0, limit = count; j < list.Count; j++)
            {
                try
                {
                    ArchiveLogicDrivePart ald = list[j];

                    if (ald.FinishTime == null || ald.FinishTime.Value < from)
                        continue;

                    if (ald.StartTime == null || ald.StartTime.Value > to)
                        continue;

                    if (limit <= 0 && l.Last() != null && l.Last().begLink != null && l.Last().begLink.timestmp < ald.StartTime)
                        continue;

                    VideoFragment[] vfs;
                    int cnt = GetFbDbManager(SystemConfigProvider.GetConfig().EventDescriptions[typeof(OldArchiveFragmentsEvent).GUID].Frequency)
                              .FindVideoFragments(ald.LogicDriveId, ald.Id, channelId, streamId, from, to, count, out vfs);
                    if (cnt <= 0 || vfs == null) continue;

                    limit -= cnt;
                    l.AddRange(vfs);
                    l.Sort((f1, f2) => { return f1 == f2 ? 0 : (f1 == null || f1.begLink == null ? -1 : (f2 == null || f2.begLink == null ? 1 : DateTime.Compare(f1.begLink.timestmp, f2.begLink.timestmp))); });
                }
                catch (Exception ex)
                {
                    ArchiveLog.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            ArchiveLog.LogException(ex, "");
        }

        if (l.Count > count)
            l.RemoveRange(count, l.Count - count);

        fragments = l.ToArray();
        return l.Count;
    }

    /// <summary>
    /// Unlike the other searches, the return value is the sum of per-part hit counts before
    /// deduplication and trimming, so it can exceed links.Count.
    /// </summary>
    public int FindMotionLinks(Guid channelId, List<Guid> objectIds, InteractiveSearchParams searchParams, ArchiveTypes archiveType, out List<FramePartLink> links)
    {
        List<FramePartLink> l = new List<FramePartLink>();
        int ret = 0;
        try
        {
            List<ArchiveLogicDrivePart> list = _maintenance.GetDriveParts(archiveType);

            for (int j = 0, limit = searchParams.objectsNum; j < list.Count; j++)
            {
                try
                {
                    ArchiveLogicDrivePart ald = searchParams.forward ? list[j] : list[list.Count - j - 1];

                   if (ald.FinishTime == null || ald.FinishTime.Value < searchParams.fromTime)
                        continue;

                    if (ald.StartTime == null || ald.StartTime.Value > searchParams.toTime)
                        continue;

                    if (limit <= 0 && searchParams.forward && l.Count > 0 && l.Last() != null && ((FrameLink)l.Last()).timestmp < ald.StartTime)
                        continue;
                    if (limit <= 0 && !searchParams.forward && l.Count > 0 && l.First() != null && ((FrameLink)l.First()).timestmp > ald.FinishTime)
                        continue;

                    List<FramePartLink> fLinks;
                    int cnt = GetFbDbManager(SystemConfigProvider.GetConfig().EventDescriptions[typeof(MotionObjectEvent).GUID].Frequency).FindMotionLinks(ald.Id, searchParams, out fLinks);
                    if (cnt <= 0 || fLinks == null) continue;
                    ret += cnt;
                    limit -= cnt;
                    // Forward batches are deduplicated and merged into the sorted list. Backward
                    // batches come from progressively older parts and are only prepended, so
                    // within a batch the store's order is kept.
                    if (searchParams.forward)
                        MergeForward(l, fLinks);
                    else
                        l.InsertRange(0, fLinks);
                }
                catch (Exception ex)
                {
                    ArchiveLog.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            ArchiveLog.LogException(ex, "");
        }

        // Inter-camera searches keep every link. Otherwise, forward searches keep the first
        // objectsNum links, and backward searches drop from the front, which keeps the last
        // objectsNum links, those from the newest parts.
        if (l.Count > searchParams.objectsNum && !searchParams.IndexatorParams.IsInterCameraSearch)
            l.RemoveRange(searchParams.forward ? searchParams.objectsNum : 0, l.Count - searchParams.objectsNum);

        links = l;
        return ret;
    }

    /// <summary>
    /// Adds one batch to an already sorted target with the fewest moves: the batch is appended
    /// whole if it sorts entirely after the target, prepended whole if it sorts entirely before,
    /// and interleaved otherwise.
    /// </summary>
    private static void MergeForward(List<FramePartLink> target, IList<FramePartLink> source)
    {
        if (source.Count == 0)
            return;

        List<FramePartLink> r1 = SortDistinct(source);
        if (target.Count == 0)
        {
            target.AddRange(r1);
            return;
        }
        // This checks the last target item's CompareWith against the first source item, and
        // appends the source whole when the result is negative.
        if (target[target.Count - 1].CompareWith(r1[0]) < 0)
        {
            target.AddRange(r1);
            return;
        }
        // This check holds when the target's first item is greater than the batch's last item, so
        // the whole batch sorts before the target.
        if (target[0].CompareWith(r1[r1.Count - 1]) > 0)
        {
            target.InsertRange(0, r1);
            return;
        }

        MergeSorted(target, r1);
    }

    /// <summary>
    /// Insertion sort by CompareWith that drops any item comparing equal to one already placed.
    /// Each new item scans backward from the end of the result. For example, [5, 3, 5] gives [5],
    /// then 3 is inserted at index 0 to give [3, 5], and the second 5 hits the equal case and is
    /// dropped.
    /// </summary>
    private static List<FramePartLink> SortDistinct(IList<FramePartLink> source)
    {
        if (source.Count == 0)
            return new List<FramePartLink> ();

        List<FramePartLink> r = new List<FramePartLink> (source.Count);
        r.Add(source[0]);
        for (int i = 1; i < source.Count; i++)
        {
            FramePartLink ge = source[i];
            bool geAdded = false;
            int lim = r.Count;
            for (; lim > 0; lim--)
            {
                int k = ge.CompareWith(r[lim - 1]);
                if (k > 0)
                {
                    geAdded = true;
                    break;
                }
                // An equal item stops the scan without setting geAdded; lim is still positive
                // then, so the duplicate is not inserted.
                if (k == 0)
                    break;
            }
            if (geAdded || lim == 0)
                r.Insert(lim, source[i]);
        }
        return r;
    }

    /// <summary>
    /// Standard two-way merge of two sorted lists into a new buffer, which then replaces the
    /// target's contents. On ties the source item is taken first, and duplicates across the two
    /// lists are kept. For example, target [1, 4] and source [2, 4] give [1, 2, 4, 4].
    /// </summary>
    private static void MergeSorted(List<FramePartLink> target, List<FramePartLink> source)
    {
        int cntOne = target.Count;
        int cntTwo = source.Count;
        List<FramePartLink> a1 = new List<FramePartLink>(cntOne + cntTwo);
        int i1 = 0;
        int i2 = 0;
        bool cont = (i1 < cntOne && i2 < cntTwo);
        while (cont)
        {
            FramePartLink fp;
            if (target[i1].CompareWith (source[i2]) < 0)
            {
                fp = target[i1];
                i1++;
                cont = i1 < cntOne;
            }
            else
            {
                fp = source[i2];
                i2++;
                cont = i2 < cntTwo;
            }
            a1.Add(fp);
        }
        // Only one of these tail loops runs, because the merge loop stops as soon as either list
        // is used up.
        for (; i1 < cntOne; i1++)
            a1.Add(target[i1]);
        for (; i2 < cntTwo; i2++)
            a1.Add(source[i2]);
        target.Clear();
        target.AddRange(a1);
    }

    /// <summary>
    /// Collects up to objectsNum face links from parts that overlap the search window. Forward
    /// results are sorted by FramePartLink.CompareByTime, and backward results are sorted in the
    /// reverse of that order, before trimming.
    /// </summary>
    public int FindFaceLinks(Guid channelId, List<Guid> objectIds, InteractiveSearchParams searchParams, ArchiveTypes archiveType, out List<FramePartLink> links)
    {
        List<FramePartLink> result = new List<FramePartLink>();
        try
        {
            List<ArchiveLogicDrivePart> list = _maintenance.GetDriveParts(archiveType);

            for (int j = 0, limit = searchParams.objectsNum; j < list.Count; j++)
            {
                try
                {
                    ArchiveLogicDrivePart ald = searchParams.forward ? list[j] : list[list.Count - j - 1];

                    if (ald.FinishTime == null || ald.FinishTime.Value < searchParams.fromTime)
                        continue;

                    if (ald.StartTime == null || ald.StartTime.Value > searchParams.toTime)
                        continue;

                    if (limit <= 0 && searchParams.forward && result.Count > 0 && result.Last() != null && ((FrameLink)result.Last()).timestmp < ald.StartTime)
                        continue;
                    if (limit <= 0 && !searchParams.forward && result.Count > 0 && result.First() != null && ((FrameLink)result.First()).timestmp > ald.FinishTime)
                        continue;

                    FramePartLink[] fLinks;
                    int cnt = GetFbDbManager(SystemConfigProvider.GetConfig().EventDescriptions[typeof(FaceDetectedEvent).GUID].Frequency).FindFaceLinks(ald.Id, searchParams, out fLinks);
                    if (cnt <= 0 || fLinks == null) continue;

                    limit -= cnt;
                    if (searchParams.forward)
                    {
                        result.AddRange(fLinks);
                        result.Sort(FramePartLink.CompareByTime);
                    }
                    else
                    {
                        result.InsertRange(0, fLinks);
                        result.Sort((l1, l2) => { return FramePartLink.CompareByTime(l2, l1); });
                    }
                }
                catch (Exception ex)
                {
                    ArchiveLog.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            ArchiveLog.LogException(ex, "");
        }

        if (result.Count > searchParams.objectsNum)
            result.RemoveRange(searchParams.objectsNum, result.Count - searchParams.objectsNum);

        links = result;
        return result.Count;
    }

    /// <summary>
    /// Returns 1 with the link from the first part in list order whose span contains the time and
    /// whose store yields a match; otherwise it returns 0. isFace selects the face or motion event
    /// type, whose frequency picks the store.
    /// </summary>
    public int FindFramePartLink(Guid channelId, Guid streamId, Guid objectId, DateTime time, bool isFace, bool strict, ArchiveTypes archiveType, out FramePartLink link)
    {
        link = null;
        try
        {
            List<ArchiveLogicDrivePart> list = _maintenance.GetDriveParts(archiveType);

            for (int j = 0, limit = 1; limit > 0 && j < list.Count; j++)
            {
                try
                {
                    ArchiveLogicDrivePart ald = list[j];

                    if (ald.FinishTime == null || ald.FinishTime.Value < time)
                        continue;

                    if (ald.StartTime == null || ald.StartTime.Value > time)
                        continue;

                    int cnt = GetFbDbManager(isFace ? SystemConfigProvider.GetConfig().EventDescriptions[typeof(FaceDetectedEvent).GUID].Frequency :
                                             SystemConfigProvider.GetConfig().EventDescriptions[typeof(MotionObjectEvent).GUID].Frequency)
                                   .FindFramePartLink(ald.Id, streamId, objectId, time, isFace, strict, out link);

                    // A miss, or a store count of zero, moves on to the next part. The first hit
                    // returns immediately, so limit only matters for the loop condition.
                    if (cnt <= 0 || link == null)
                        continue;
                    else
                    {
                        limit -= cnt;
                        return 1;
                    }
                }
                catch (Exception ex)
                {
                    ArchiveLog.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            ArchiveLog.LogException(ex, "");
        }

        return 0;
    }

    /// <summary>
    /// Registers the same key and id with all four stores so that each store holds an entry for it,
    /// then returns true.
    /// </summary>
    public bool RegisterEntry(string key, Guid id, bool force)
    {
        _fdb0.RegisterCacheKey(new CacheKey(key, id));
        _fdb1.RegisterCacheKey(new CacheKey(key, id));
        _fdb2.RegisterCacheKey(new CacheKey(key, id));
        _fdbU.RegisterCacheKey(new CacheKey(key, id));
        return true;
    }
}
