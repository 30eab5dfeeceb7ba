/*
 * Routes event writes and archive searches to a set of per-store database managers, picking the
 * store for an event type by the Frequency that the server event catalog gives for that type. Most
 * search methods walk the logical drive parts of the archive forward or backward and skip parts
 * whose time range cannot overlap the query. Once enough results are gathered, they also skip a
 * part that lies wholly beyond the newest or oldest result already kept. Each part's results are
 * merged into one time-ordered list, which is then trimmed for paging. A failure in one part is
 * logged and the walk moves on, so callers get partial results instead of an exception.
 */
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Linq;

public class ArchiveQueryService
{
    public static int ReservedCounterA;
    public static int ReservedCounterB;
    public static int ReservedCounterC;
    public static int ReservedCounterD;

    private readonly IArchiveService _archiveService;
    private readonly DatabaseBackupManager archiveMirrorDbManager;
    private bool archiveMirrorDbManagerIsVisible;

    /// <summary>
    /// Holds the five per-store managers registered in the constructor; searches reach them either
    /// through GetDbManager with a catalog Frequency or directly through FdbuManager.
    /// </summary>
    private readonly DbManagerCollection _dbManagers = new DbManagerCollection();


    /// <summary>
    /// Taken only in the constructor, around the assignment of _archiveService.
    /// </summary>
    private readonly object _lock = new object();


    /// <summary>
    /// Null means the collection cannot report a state; otherwise true when the collection reports
    /// true or the mirror manager is running a restore, e.g. aggregate false with a restore running
    /// gives true.
    /// </summary>
    public bool? HasUnsavedChanges
    {
        get
        {
            bool? state = _dbManagers.AggregateState;
            if (!state.HasValue)
            {
                return null;
            }

            bool restoreRunning = archiveMirrorDbManager != null && archiveMirrorDbManager.IsRestoreRunning;
            return restoreRunning | _dbManagers.AggregateState.Value;
        }
    }


    /// <summary>
    /// The mirror manager, when requested, is given the same collection that the five Firebird
    /// managers are registered into afterwards; each manager gets its own string key, and three of
    /// them get MaxSaveAgeSeconds 3.0 while the rest keep their default.
    /// </summary>
    public ArchiveQueryService(IArchiveService archiveService, ArchiveConfig configData, ArchiveDrivesService drivesService, bool sequentialDataBasePartsSearch)
    {
        lock (_lock)
        {
            _archiveService = archiveService;
        }

        if (sequentialDataBasePartsSearch)
        {
            archiveMirrorDbManager = new DatabaseBackupManager(archiveService, configData, _dbManagers, drivesService);
        }

        var oldArchiveLinksEventDbManager = new FirebirdArchiveDbManager(_archiveService, configData, "FDB0", drivesService);
        _dbManagers.RegisterDbManager(oldArchiveLinksEventDbManager);

        var oldArchiveFragmentsEventDbManager = new FirebirdArchiveDbManager(_archiveService, configData, "FDB1", drivesService) { MaxSaveAgeSeconds = 3.0 };
        _dbManagers.RegisterDbManager(oldArchiveFragmentsEventDbManager);

        var engineExceptionEventEvacuationDbManager = new FirebirdArchiveDbManager(_archiveService, configData, "FDB2", drivesService);
        _dbManagers.RegisterDbManager(engineExceptionEventEvacuationDbManager);

        var logEventsDbManager = new FirebirdArchiveDbManager(_archiveService, configData, "FDBU", drivesService) { MaxSaveAgeSeconds = 3.0 };
        _dbManagers.RegisterDbManager(logEventsDbManager);

        var motionObjectsDbManager = new FirebirdArchiveDbManager(_archiveService, configData, "FDBMF", drivesService) { MaxSaveAgeSeconds = 3.0 };
        _dbManagers.RegisterDbManager(motionObjectsDbManager);
    }


    /// <summary>
    /// The collection is resumed before the optional mirror manager.
    /// </summary>
    public void StartRun()
    {
        _dbManagers.Resume();
        archiveMirrorDbManager?.Resume();
    }

    public void Stop()
    {
        _dbManagers.Start();
        archiveMirrorDbManager?.Start();
    }

    public bool IsChannelActive(int channel)
    {
        return _dbManagers.WaitForStop(channel);
    }

    public bool IsReady()
    {
        return _dbManagers.WaitUntilReady();
    }


    /// <summary>
    /// Drops the event with no signal to the caller when no drive id can be obtained, when that
    /// drive has no config, or when the catalog has no description for the event type. LogicDriveId
    /// is written onto the caller's object before the last two checks, so it stays set even when
    /// the event is then dropped. Records are only enqueued here, not written.
    /// </summary>
    public void SaveEvent(DateTime reqTime, ArchiveDbData eventData, ArchiveTypes archiveType)
    {
        Guid driveId = _archiveService.CreateArchiveDrive(reqTime, false, archiveType);
        if (driveId == Guid.Empty)
        {
            return;
        }

        eventData.LogicDriveId = driveId;

        if (_archiveService.GetDriveConfig(driveId) == null
            || !EventCatalog.GetServerConfig().EventDescriptions.ContainsKey(eventData.GetEventTypeId()))
        {
            return;
        }

        // CommonAndEventLog matches both branches and queues two records, EventLogOnly only the
        // special table, CommonLogOnly only the unified table; any other mode queues nothing.
        if ((eventData.SaveMode == EventSaveMode.CommonAndEventLog)
            || (eventData.SaveMode == EventSaveMode.EventLogOnly))
        {
            ArchiveDbData eventTable = ArchiveTableCompiler.CompileSpecialLogTable(eventData, true);
            // The special table goes to whichever store matches this event type's catalog
            // Frequency, while the unified table always goes to the FdbuManager store.
            _dbManagers.GetDbManager(EventCatalog.GetServerConfig().EventDescriptions[eventData.GetEventTypeId()].Frequency).EnqueueRecord(eventTable);
        }

        if (eventData.SaveMode == EventSaveMode.CommonAndEventLog
            || eventData.SaveMode == EventSaveMode.CommonLogOnly)
        {
            ArchiveDbData coreEventTable = ArchiveTableCompiler.CompileUnifiedLogTable(eventData);
            _dbManagers.FdbuManager.EnqueueRecord(coreEventTable);
        }
    }

    /// <summary>
    /// Paging is done here rather than in the stores: every part is asked for the first Limit +
    /// Offset matches starting at offset 0, and the merged list is cut afterwards. With Limit 20
    /// and Offset 40, each part is asked for 60 rows; the first 40 merged events are dropped and at
    /// most 20 are returned. The return value is the size of that page, not the total number of
    /// matches.
    /// </summary>
    public int FindUnifiedLogEvents(FindUnifiedLogEventsOptions options, out List<IArchiveEventWithInitiator> events)
    {
        events = new List<IArchiveEventWithInitiator>();

        try
        {
            // IsSearchFromBegin picks the walk order over this list: ascending index when set,
            // descending index otherwise.
            List<ArchiveLogicDrivePart> parts = _archiveService.GetLogicDriveParts(options.ArchiveType);

            int needFind = options.Limit + options.Offset;
            for (int i = 0; i < parts.Count; i++)
            {
                try
                {
                    ArchiveLogicDrivePart part;
                    if (options.IsSearchFromBegin)
                    {
                        part = parts[i];
                    }
                    else
                    {
                        part = parts[parts.Count - i - 1];
                    }

                    // A part is kept only if its [StartTime, FinishTime] range can overlap the
                    // query. A part with no FinishTime is skipped only when the query has a
                    // StartTime, and one with no StartTime only when the query has a FinishTime.
                    if ((options.StartTime.HasValue) && (!part.FinishTime.HasValue || (part.FinishTime.Value < options.StartTime.Value)))
                    {
                        continue;
                    }
                    if ((options.FinishTime.HasValue) && (!part.StartTime.HasValue || (part.StartTime.Value > options.FinishTime.Value)))
                    {
                        continue;
                    }

                    // Once the Limit + Offset quota is used up, a later part is still queried
                    // unless it lies wholly past the boundary result. Searching from the
                    // beginning, that means the part starts after the last kept event; otherwise
                    // it means the part finishes before the first kept event. A part that overlaps
                    // the kept range can still hold events that belong in the page.
                    if (needFind <= 0)
                    {
                        if (options.IsSearchFromBegin)
                        {
                            if ((events.Last()?.RawEvent != null) && (events.Last().RawEvent.EventTime < part.StartTime))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if ((events.First() != null) && (events.First().RawEvent != null) && (events.First().RawEvent.EventTime > part.FinishTime))
                            {
                                continue;
                            }
                        }
                    }

                    List<CoreEvent> tempList;
                    // Each part gets a copy of the caller's filters with offset 0 and limit Offset
                    // + Limit, so that paging is applied only once, on the merged list.
                    var optionsPart = new FindUnifiedLogEventsOptions(options.SelectedChannels,
                        options.SelectedCategories, options.SelectedEventTypes,
                        options.StartTime, options.FinishTime,
                        options.SelectedInitiatorTypes, options.SelectedInitiators, options.IsSearchFromBegin,
                        0, options.Offset + options.Limit,
                        options.Comment, options.ArchiveType, options.TypeAndCategoryComparisonType);
                    int addedCount = _dbManagers.FdbuManager.FindUnifiedLogEvents(part.Id, optionsPart, out tempList);
                    if ((addedCount > 0) && (tempList != null))
                    {
                        needFind -= addedCount;

                        // Forward results are appended and the whole list re-sorted by the
                        // element's own ordering. Backward results are put in front, sorted
                        // ascending and then reversed, so the list runs newest first.
                        if (optionsPart.IsSearchFromBegin)
                        {
                            events.AddRange(tempList);
                            events.Sort();
                        }
                        else
                        {
                            events.InsertRange(0, tempList);
                            events.Sort();
                            events.Reverse();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerFactory.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "");
        }

        // Fewer matches than Offset means the requested page is past the end, so an empty list is
        // returned rather than a short one.
        if (options.Offset > 0)
        {
            if (events.Count < options.Offset)
            {
                events.Clear();
            }
            else
            {
                events.RemoveRange(0, options.Offset);
            }
        }

        if (events.Count > options.Limit)
        {
            events.RemoveRange(options.Limit, events.Count - options.Limit);
        }

        return events.Count;
    }

    /// <summary>
    /// Runs the same part walk, cutoff and paging as FindUnifiedLogEvents, but queries a store per
    /// event type. With SelectedEventTypeIds null, only SelectedEventTypeId is queried. Otherwise
    /// each listed id is queried through FindEvents, which lowers needFind by reference. The type
    /// loop stops only when needFind goes below zero: with a quota of 10 and a first type returning
    /// exactly 10, needFind is 0 and the next type is still queried.
    /// </summary>
    public int FindSpecialEvents(FindSpecialEventsOptions options, out List<IArchiveEvent> events)
    {
        events = new List<IArchiveEvent>();
        try
        {
            List<ArchiveLogicDrivePart> parts = _archiveService.GetLogicDriveParts(options.ArchiveType);

            int needFind = options.Limit + options.Offset;

            for (int i = 0; i < parts.Count; i++)
            {
                try
                {
                    ArchiveLogicDrivePart part;
                    if (options.IsSearchFromBegin)
                    {
                        part = parts[i];
                    }
                    else
                    {
                        part = parts[parts.Count - i - 1];
                    }

                    if ((options.StartTime.HasValue) && (!part.FinishTime.HasValue || (part.FinishTime.Value < options.StartTime.Value)))
                    {
                        continue;
                    }
                    if ((options.FinishTime.HasValue) && (!part.StartTime.HasValue || (part.StartTime.Value > options.FinishTime.Value)))
                    {
                        continue;
                    }

                    if (needFind <= 0)
                    {
                        if (options.IsSearchFromBegin)
                        {
                            if ((events.Last() != null) && (events.Last().RawEvent != null) && (events.Last().RawEvent.EventTime < part.StartTime))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if ((events.First() != null) && (events.First().RawEvent != null) && (events.First().RawEvent.EventTime > part.FinishTime))
                            {
                                continue;
                            }
                        }
                    }

                    if (options.SelectedEventTypeIds == null)
                    {
                        FindEvents(options, events, options.SelectedEventTypeId, part, ref needFind);
                    }
                    else
                    {
                        foreach (Guid selectedEventTypeId in options.SelectedEventTypeIds.Items)
                        {
                            FindEvents(options, events, selectedEventTypeId, part, ref needFind);

                            if (needFind < 0)
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerFactory.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "");
        }


        //если истинное количество найденных событий меньше, чем количество событий, которое необходимо пропустить с учетом постраничного вывода - очищаем список событий, чтобы само постраничное отображение на клиенте корректно отображалось, т.к. по логике постраничного в сохраненном окне в клиенте так
        if (options.Offset > 0)
        {
            if (events.Count < options.Offset)
            {
                events.Clear();
            }
            else
            {
                events.RemoveRange(0, options.Offset);
            }
        }

        if (events.Count > options.Limit)
        {
            events.RemoveRange(options.Limit, events.Count - options.Limit);
        }

        return events.Count;
    }


    /// <summary>
    /// Finds the single link nearest to evTimestamp in the given direction. countDown starts at 1,
    /// so after the first hit the loop only queries parts that could hold a nearer link. Forward
    /// keeps the earliest link returned and backward the latest. Every part is queried in the store
    /// chosen by the OldArchiveLinksEvent frequency.
    /// </summary>
    public bool TryFindLink(Guid guid, Guid cameraId, DateTime evTimestamp, bool forward, FrameTypes type, out DbLink link)
    {
        link = null;
        try
        {
            List<ArchiveLogicDrivePart> parts = _archiveService.GetLogicDriveParts();
            int countDown = 1;
            for (int i = 0; i < parts.Count; i++)
            {
                try
                {
                    ArchiveLogicDrivePart part;

                    if (forward)
                    {
                        part = parts[i];
                    }
                    else
                    {
                        part = parts[parts.Count - i - 1];
                    }

                    // Forward ignores parts that end before evTimestamp; backward ignores parts
                    // that start after it.
                    if (forward && (!part.FinishTime.HasValue || (part.FinishTime.Value < evTimestamp)))
                    {
                        continue;
                    }
                    if (!forward && (!part.StartTime.HasValue || (part.StartTime.Value > evTimestamp)))
                    {
                        continue;
                    }

                    // After a hit, forward skips parts starting after the kept link and backward
                    // skips parts finishing before it, since neither could contain a closer link.
                    if (countDown <= 0)
                    {
                        if (forward)
                        {
                            if ((link != null) && (link.timestmp < part.StartTime))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if ((link != null) && (link.timestmp > part.FinishTime))
                            {
                                continue;
                            }
                        }
                    }

                    if (_dbManagers.GetDbManager(EventCatalog.GetServerConfig().EventDescriptions[typeof(OldArchiveLinksEvent).GUID].Frequency).
                        FindLinkNearest(part.LogicDriveId, part.Id, guid, cameraId, evTimestamp, forward, type, out DbLink firstLink))
                    {
                        if ((firstLink != null))
                        {
                            countDown--;
                            if (link == null)
                            {
                                link = firstLink;
                            }
                            else
                            {
                                if (forward)
                                {
                                    if (firstLink.timestmp < link.timestmp)
                                    {
                                        link = firstLink;
                                    }
                                }
                                else
                                {
                                    if (firstLink.timestmp > link.timestmp)
                                    {
                                        link = firstLink;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerFactory.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "");
        }

        if (link != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Collects up to count links starting at startTimestmp, reading the store for the
    /// OldArchiveLinksEvent frequency. Every part is asked for the full count, not the remaining
    /// leftCount. The merged list is re-sorted after each part and trimmed to count at the end.
    /// </summary>
    public int FindLinks(Guid guid, Guid cameraId, DateTime startTimestmp, bool forward, int count, FrameTypes type, out List<DbLink> lst)
    {
        lst = new List<DbLink>();

        try
        {
            List<ArchiveLogicDrivePart> parts = _archiveService.GetLogicDriveParts();
            int leftCount = count;

            for (int i = 0; i < parts.Count; i++)
            {
                try
                {
                    ArchiveLogicDrivePart part;

                    if (forward)
                    {
                        part = parts[i];
                    }
                    else
                    {
                        part = parts[parts.Count - i - 1];
                    }

                    if (forward && (!part.FinishTime.HasValue || (part.FinishTime.Value < startTimestmp)))
                    {
                        continue;
                    }
                    if (!forward && (!part.StartTime.HasValue || (part.StartTime.Value > startTimestmp)))
                    {
                        continue;
                    }

                    // When the quota is met, lst.Last() is the boundary in both directions: the
                    // latest link going forward and the oldest link going backward, since the
                    // backward list is sorted newest first.
                    if (leftCount <= 0)
                    {
                        if (forward)
                        {
                            if ((lst.Last() != null) && (lst.Last().timestmp < part.StartTime))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if ((lst.Last() != null) && (lst.Last().timestmp > part.FinishTime))
                            {
                                continue;
                            }
                        }
                    }

                    int added = _dbManagers.GetDbManager(EventCatalog.GetServerConfig().EventDescriptions[typeof(OldArchiveLinksEvent).GUID].Frequency).
                        FindLinks(part.LogicDriveId, part.Id, guid, cameraId, startTimestmp, forward, count, type, out List<DbLink> tempList);
                    if ((added > 0) && (tempList != null))
                    {
                        leftCount -= added;
                        lst.AddRange(tempList);
                        if (forward)
                        {
                            // Ascending by timestmp; a null f1 sorts before anything, and then a
                            // null f2 sorts after anything.
                            lst.Sort(
                                (f1, f2) =>
                                {
                                    return (f1 == null ? -1 : (f2 == null ? 1 : DateTime.Compare(f1.timestmp, f2.timestmp)));
                                }
                            );
                        }
                        else
                        {
                            // The lambda names its parameters in swapped order, so the same
                            // comparison body yields descending timestmp order for the backward
                            // search.
                            lst.Sort(
                                (f2, f1) =>
                                {
                                    return (f1 == null ? -1 : (f2 == null ? 1 : DateTime.Compare(f1.timestmp, f2.timestmp)));
                                }
                            );
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerFactory.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "");
        }

        if (lst.Count > count)
        {
            lst.RemoveRange(count, lst.Count - count);
        }

        return lst.Count;
    }

    /// <summary>
    /// Parts are always walked in ascending order and must overlap [startTime, finishTime];
    /// fragments come from the store for the OldArchiveFragmentsEvent frequency. After the quota is
    /// met, a part is skipped only when it starts after the begLink time of the last kept fragment.
    /// The list is trimmed to count and returned as an array copy.
    /// </summary>
    public int FindVideoFragments(Guid guid, Guid cameraId, DateTime startTime, DateTime finishTime, int count, out VideoFragment[] links)
    {
        List<VideoFragment> linkList = new List<VideoFragment>();

        try
        {
            List<ArchiveLogicDrivePart> parts = _archiveService.GetLogicDriveParts();
            int leftCount = count;

            for (int i = 0; i < parts.Count; i++)
            {
                try
                {
                    ArchiveLogicDrivePart part = parts[i];

                    if (!part.FinishTime.HasValue || (part.FinishTime.Value < startTime))
                    {
                        continue;
                    }
                    if (!part.StartTime.HasValue || (part.StartTime.Value > finishTime))
                    {
                        continue;
                    }

                    if ((leftCount <= 0) && (linkList.Last() != null) && (linkList.Last().begLink != null) && (linkList.Last().begLink.timestmp < part.StartTime))
                    {
                        continue;
                    }

                    int added = _dbManagers.GetDbManager(EventCatalog.GetServerConfig().EventDescriptions[typeof(OldArchiveFragmentsEvent).GUID].Frequency).
                        FindFragments(part.LogicDriveId, part.Id, guid, cameraId, startTime, finishTime, count, out VideoFragment[] tempLinks);
                    if ((added > 0) && (tempLinks != null))
                    {
                        leftCount -= added;
                        linkList.AddRange(tempLinks);
                        // The same reference compares as equal; otherwise a fragment that is null
                        // or has no begLink sorts first, and the rest are ordered by
                        // begLink.timestmp.
                        linkList.Sort(
                            (f1, f2) =>
                            {
                                return ((f1 == f2) ? 0 : ((f1 == null || f1.begLink == null) ? -1 : ((f2 == null || f2.begLink == null) ? 1 : DateTime.Compare(f1.begLink.timestmp, f2.begLink.timestmp))));
                            }
                        );
                    }
                }
                catch (Exception ex)
                {
                    LoggerFactory.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "");
        }

        if (linkList.Count > count)
        {
            linkList.RemoveRange(count, linkList.Count - count);
        }

        links = linkList.ToArray();
        return linkList.Count;
    }


    /// <summary>
    /// Gathers interactive-search links from the store for the TrackElementEvent frequency, walking
    /// parts in the direction set by searchParams.forward and limited by objectsNum. The return
    /// value is addSum, the sum of what every part reported. That sum can be larger than
    /// links.Count, because of trimming, and can differ from it after MergeParts drops duplicates.
    /// </summary>
    public int FindTrackedElements(
        Guid fragmentId,
        List<Guid> selectedChannelsList,
        InteractiveSearchParams searchParams,
        ArchiveTypes arcType,
        out List<FramePartLink> links)
    {
        List<FramePartLink> linksList = new List<FramePartLink>();
        int addSum = 0;
        try
        {
            List<ArchiveLogicDrivePart> parts = _archiveService.GetLogicDriveParts(arcType);

            int findCountDown = searchParams.objectsNum;

            for (int i = 0; i < parts.Count; i++)
            {
                try
                {
                    ArchiveLogicDrivePart part = searchParams.forward ? parts[i] : parts[parts.Count - i - 1];

                    if (!part.FinishTime.HasValue || (part.FinishTime.Value < searchParams.fromTime))
                    {
                        continue;
                    }
                    if (!part.StartTime.HasValue || (part.StartTime.Value > searchParams.toTime))
                    {
                        continue;
                    }

                    if (findCountDown <= 0)
                    {
                        if (searchParams.forward)
                        {
                            if ((linksList.Count > 0) && (linksList.Last() != null) && (linksList.Last().timestmp < part.StartTime))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if ((linksList.Count > 0) && (linksList.First() != null) && (linksList.First().timestmp > part.FinishTime))
                            {
                                continue;
                            }
                        }
                    }

                    int added = _dbManagers.GetDbManager(EventCatalog.GetServerConfig().EventDescriptions[typeof(TrackElementEvent).GUID].Frequency).
                        FindInteractiveLinks(part.Id, searchParams, out List<FramePartLink> tempList);
                    if ((added > 0) && (tempList != null))
                    {
                        addSum += added;
                        findCountDown -= added;

                        // Forward results go through MergeParts, which sorts, de-duplicates and
                        // merges them. Backward results are put in front of the list as received,
                        // with no sorting or de-duplication.
                        if (searchParams.forward)
                        {
                            MergeParts(linksList, tempList);
                        }
                        else
                        {
                            linksList.InsertRange(0, tempList);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerFactory.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "");
        }

        // Inter-camera searches are never trimmed. Otherwise forward keeps the first objectsNum
        // entries and backward the last objectsNum, which came from the parts visited first. For
        // example, 70 backward links with objectsNum 50 lose the first 20.
        if (linksList.Count > searchParams.objectsNum)
        {
            if (searchParams.IndexatorParams == null || !searchParams.IndexatorParams.IsInterCameraSearch)
            {
                linksList.RemoveRange(searchParams.forward ? searchParams.objectsNum : 0, linksList.Count - searchParams.objectsNum);
            }
        }

        links = linksList;
        return addSum;
    }


    /// <summary>
    /// Queries one part in the store that matches this event type's catalog Frequency and asks for
    /// the first Limit + Offset events from offset 0. The results are merged into the shared list
    /// in the same way FindUnifiedLogEvents merges them. needFind is passed by reference, so the
    /// caller's cutoff checks see each type's count.
    /// </summary>
    private void FindEvents(FindSpecialEventsOptions options, List<IArchiveEvent> events, Guid selectedEventTypeId, ArchiveLogicDrivePart part, ref int needFind)
    {
        var optionsPart = new FindSpecialEventsOptions(
            options.SelectedChannels,
            selectedEventTypeId,
            options.SelectedCategories,
            options.StartTime, options.FinishTime,
            options.IsSearchFromBegin,
            0, options.Limit + options.Offset,
            options.Comment,
            options.ArchiveType,
            options.QueryOptions,
            options.NeedOptionalFields,
            options.SelectedEventTypeIds);
        int addedCount = _dbManagers.GetDbManager(
                EventCatalog.GetServerConfig().EventDescriptions[selectedEventTypeId].Frequency).
            FindSpecialEvents(part.Id, optionsPart, out List<CoreEvent> tempList);
        if ((addedCount > 0) && (tempList != null))
        {
            needFind -= addedCount;

            if (options.IsSearchFromBegin)
            {
                events.AddRange(tempList);
                events.Sort();
            }
            else
            {
                events.InsertRange(0, tempList);
                events.Sort();
                events.Reverse();
            }
        }
    }


    /// <summary>
    /// Expects parts1 to be sorted by CompareByTimestampThenId already, and leaves it sorted by the
    /// same order. parts2 is first sorted and de-duplicated. It is then appended when it lies
    /// wholly after parts1, prepended when it lies wholly before, and fully merged otherwise. An
    /// element comparing equal across the two lists rules out both fast paths.
    /// </summary>
    private static void MergeParts(List<FramePartLink> parts1, IList<FramePartLink> parts2)
    {
        if (parts2.Count == 0)
        {
            return;
        }

        var  lst2Sorted = SortAndDeduplicate(parts2);
        if (parts1.Count == 0)
        {
            parts1.AddRange(lst2Sorted);
            return;
        }

        //простые случаи - lst1 находится до lst2 или lst1 находится после lst2:
        if (FramePartLinkExtensions.CompareByTimestampThenId(parts1[parts1.Count - 1], lst2Sorted[0]) < 0)
        {
            parts1.AddRange(lst2Sorted);
            return;
        }
        if (FramePartLinkExtensions.CompareByTimestampThenId(parts1[0], lst2Sorted[lst2Sorted.Count - 1]) > 0)
        {
            parts1.InsertRange(0, lst2Sorted);
            return;
        }

        // сложный случай:
        MergeSortedLists(parts1, lst2Sorted);
    }

    /// <summary>
    /// Builds the result by insertion sort, scanning from the end of the sorted list. A larger
    /// element is inserted after the first smaller one it meets, an equal one is dropped, and one
    /// smaller than all goes to the front. With sorted [t1, t3]: t2 stops at t1 and is inserted
    /// between; a second t3 stops at once and is dropped; t0 reaches j = 0 and is inserted first.
    /// Already-sorted input costs one comparison per element, while reverse-ordered input costs
    /// quadratic time.
    /// </summary>
    internal static List<FramePartLink> SortAndDeduplicate(IList<FramePartLink> inList)
    {
        if (inList.Count == 0)
        {
            return new List<FramePartLink>();
        }

        var sorted = new List<FramePartLink>(inList.Count) { inList[0] };

        // i указывает на второй элемент в списке inList, т.к. первый есть в sorted:
        for (int i = 1; i < inList.Count; i++)
        {
            FramePartLink l1 = inList[i];

            //определяем индекс для вставки и кладем элемент в sorted:
            bool notFound = false;
            int j;
            for (j = sorted.Count; j > 0; j--)
            {
                int cmpRes = FramePartLinkExtensions.CompareByTimestampThenId(l1, sorted[j - 1]);
                if (cmpRes > 0)
                {
                    notFound = true;
                    break;
                }
                else if (cmpRes == 0)
                {
                    break;
                }
            }
            // notFound marks a smaller element found at j - 1 and j == 0 means none was smaller;
            // in both cases the element is new, while an equal match leaves both false with j
            // above zero and skips the insert.
            if (notFound || (j == 0))
            {
                sorted.Insert(j, inList[i]);
            }
        }

        return sorted;
    }

    /// <summary>
    /// Standard two-way merge of lists that are both sorted by CompareByTimestampThenId. On a tie
    /// the sorted2 element is taken first, and both copies are kept. The result replaces the
    /// contents of sorted1 in place, so the caller's list reference still sees the merged data.
    /// </summary>
    private static void MergeSortedLists(List<FramePartLink> sorted1, List<FramePartLink> sorted2)
    {
        int count1 = sorted1.Count;
        int count2 = sorted2.Count;
        var  sortedFull = new List<FramePartLink>(count1 + count2);

        // curPos1, curPos2 указывают на текущий обрабатываемый элемент в каждом из списков sorted1, sorted2:
        int curPos1 = 0;
        int curPos2 = 0;
        while ((curPos1 < count1) && (curPos2 < count2))
        {
            FramePartLink l;
            if (FramePartLinkExtensions.CompareByTimestampThenId(sorted1[curPos1], sorted2[curPos2]) < 0)
            {
                l = sorted1[curPos1++];
            }
            else
            {
                l = sorted2[curPos2++];
            }
            sortedFull.Add(l);
        }

        //добавляем оставшиеся элементы:
        while (curPos1 < count1)
        {
            sortedFull.Add(sorted1[curPos1]);
            curPos1++;
        }
        while (curPos2 < count2)
        {
            sortedFull.Add(sorted2[curPos2]);
            curPos2++;
        }

        sorted1.Clear();
        sorted1.AddRange(sortedFull);
    }


    /// <summary>
    /// Gathers face-detection links from the store for the FaceDetectedEvent frequency, with the
    /// same part walk and quota cutoff as FindTrackedElements. The list is re-sorted after every
    /// part and trimmed to the first objectsNum entries. Unlike FindTrackedElements, it returns the
    /// size of the trimmed list.
    /// </summary>
    public int FindFaceDetections(
        Guid fragmentId,
        List<Guid> selectedChannelsList,
        InteractiveSearchParams searchParams,
        ArchiveTypes arcType,
        out List<FramePartLink> links)
    {
        List<FramePartLink> linkList = new List<FramePartLink>();

        try
        {
            List<ArchiveLogicDrivePart> parts = _archiveService.GetLogicDriveParts(arcType);
            int countDown = searchParams.objectsNum;

            for (int i = 0; i < parts.Count; i++)
            {
                try
                {
                    ArchiveLogicDrivePart part = searchParams.forward ? parts[i] : parts[parts.Count - i - 1];

                    if (!part.FinishTime.HasValue || (part.FinishTime.Value < searchParams.fromTime))
                    {
                        continue;
                    }
                    if (!part.StartTime.HasValue || (part.StartTime.Value > searchParams.toTime))
                    {
                        continue;
                    }

                    if (countDown <= 0)
                    {
                        if (searchParams.forward)
                        {
                            if ((linkList.Count > 0) && (linkList.Last() != null) && (linkList.Last().timestmp < part.StartTime))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if ((linkList.Count > 0) && (linkList.First() != null) && (linkList.First().timestmp > part.FinishTime))
                            {
                                continue;
                            }
                        }
                    }

                    int partFind = _dbManagers.GetDbManager(EventCatalog.GetServerConfig().EventDescriptions[typeof(FaceDetectedEvent).GUID].Frequency).
                        FindInteractiveLinksArray(part.Id, searchParams, out FramePartLink[] tempLinks);

                    if ((partFind > 0) && (tempLinks != null))
                    {
                        countDown = countDown - partFind;
                        if (searchParams.forward)
                        {
                            linkList.AddRange(tempLinks);
                            // Forward keeps ascending time order; backward sorts with the
                            // arguments swapped for descending order, so the trim below keeps the
                            // first objectsNum of the list in both directions.
                            linkList.Sort(FramePartLink.CompareByTime);
                        }
                        else
                        {
                            linkList.InsertRange(0, tempLinks);
                            linkList.Sort((l1, l2) => FramePartLink.CompareByTime(l2, l1));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerFactory.LogException(ex, "");
                }
            }

        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "");
        }

        if (linkList.Count > searchParams.objectsNum)
        {
            linkList.RemoveRange(searchParams.objectsNum, linkList.Count - searchParams.objectsNum);
        }

        links = linkList;
        return linkList.Count;
    }

    /// <summary>
    /// Walks parts only in ascending order, whatever forward is, and queries only parts whose time
    /// range contains t. The store is chosen by the FaceDetectedEvent frequency when isFaceDetected
    /// is set and by the MotionObjectEvent frequency otherwise. Returns 1 as soon as one part
    /// reports a link, and 0 when no part does or an error occurs.
    /// </summary>
    public int FindFirstFacePartDevelopment(Guid decoratorId, Guid cameraId, Guid guid, DateTime t,
        bool isFaceDetected, bool forward, ArchiveTypes archiveType, out FramePartLink link)
    {
        link = null;
        try
        {
            List<ArchiveLogicDrivePart> parts = _archiveService.GetLogicDriveParts(archiveType);
            for (int countDown = 1, i = 0; (countDown > 0) && (i < parts.Count); i++)
            {
                try
                {
                    ArchiveLogicDrivePart part = parts[i];

                    if (!part.FinishTime.HasValue || (part.FinishTime.Value < t))
                    {
                        continue;
                    }
                    if (!part.StartTime.HasValue || (part.StartTime.Value > t))
                    {
                        continue;
                    }

                    int partFind = _dbManagers.GetDbManager(isFaceDetected ?
                        EventCatalog.GetServerConfig().EventDescriptions[typeof(FaceDetectedEvent).GUID].Frequency :
                        EventCatalog.GetServerConfig().EventDescriptions[typeof(MotionObjectEvent).GUID].Frequency).
                        FindFrameLink(part.Id, cameraId, guid, t, isFaceDetected, forward, out link);

                    if ((partFind > 0) && (link != null))
                    {
                        countDown = countDown - partFind;
                        return 1;
                    }
                }
                catch (Exception ex)
                {
                    LoggerFactory.LogException(ex, "");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "");
        }

        return 0;
    }


    /// <summary>
    /// Returns whatever the collection's BroadcastRequest gives for the table, frame id and
    /// temp-table flag.
    /// </summary>
    public bool HasAccess(string tableName, Guid iFrameId, bool isTempTable)
    {
        return _dbManagers.BroadcastRequest(tableName, iFrameId, isTempTable);
    }
}
