/*
 * Builds the rows of a work time tracking report and exposes them as a grouped, filtered view for
 * binding. FillRecords walks the requested range one local day at a time and makes one item per
 * face seen that day. For each work time zone it pairs the face's entry and exit camera records
 * into intervals, capping an open interval at the earliest of day end, filter end and build start.
 * The view groups items by LocalDate and filters them with IsSuitableReportItem, which also sets
 * each item's filter zone and adds up ViolationsCount. Clear disposes the items and resets the
 * count and camera strings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Gardalor;
using FaceRecognition.Client.Configurator;
using FaceRecognition.Common;
using FaceRecognition.Settings;
using GUISDK;
using GUISDK.Helpers;

namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    class WorkTimeTrackingPresentationVm : BaseViewModel
    {
        private readonly WorkTimeTrackingReportSettingsVm _settings;
        private readonly IEnumerable<IChannelDescription> _cameras;
        /// <summary>
        /// Local end of the filter range and the build start time. FillRecords sets both before any
        /// interval is built, and GetMaxPossibleOutDateTimeLocal reads them to cap open intervals.
        /// </summary>
        private DateTime _filtersEndDateTimeLocal;
        private DateTime _buildStartDateTime;
        #region .  Properties  .

        public ICollectionView CollectionItems
        {
            get { return NotifyPropertyGet<ICollectionView>(() => CollectionItems); }
            set { NotifyPropertySet<ICollectionView>(() => CollectionItems, value); }
        }

        public ObservableRangeCollection<WorkTimeTrackingReportItemVm> WorkTimeTrackingItems
        {
            get { return NotifyPropertyGet<ObservableRangeCollection<WorkTimeTrackingReportItemVm>>(() => WorkTimeTrackingItems); }
            set { NotifyPropertySet<ObservableRangeCollection<WorkTimeTrackingReportItemVm>>(() => WorkTimeTrackingItems, value); }
        }

        public string EnterCameras
        {
            get => NotifyPropertyGet<string>(() => EnterCameras);
            set => NotifyPropertySet(() => EnterCameras, value);
        }

        public string ExitCameras
        {
            get => NotifyPropertyGet<string>(() => ExitCameras);
            set => NotifyPropertySet(() => ExitCameras, value);
        }

        /// <summary>
        /// Raised by the context menu action with the selected item; never raised while
        /// SelectedItem is null.
        /// </summary>
        public event Action<WorkTimeTrackingReportItemVm> OpeningIndividualReport;

        public WorkTimeTrackingReportItemVm SelectedItem
        {
            get { return NotifyPropertyGet<WorkTimeTrackingReportItemVm>(() => SelectedItem); }
            set { NotifyPropertySet<WorkTimeTrackingReportItemVm>(() => SelectedItem, value); }
        }

        /// <summary>
        /// Counts violation flags of items the view filter accepts. It grows on every accepting
        /// pass of IsSuitableReportItem and returns to zero only in Clear.
        /// </summary>
        public int ViolationsCount
        {
            get => NotifyPropertyGet<int>(() => ViolationsCount);
            set => NotifyPropertySet(() => ViolationsCount, value);
        }

        public ObservableCollection<ContextMenuItem> ContextMenuItems { get; }
        #endregion

        public WorkTimeTrackingPresentationVm(WorkTimeTrackingReportSettingsVm settings,
            IEnumerable<IChannelDescription> cameras)
        {
            // Both collections are created before CreateContextMenuItems and the view setup, which
            // use them.
            ContextMenuItems = new ObservableCollection<ContextMenuItem>();
            WorkTimeTrackingItems = new ObservableRangeCollection<WorkTimeTrackingReportItemVm>();

            _settings = settings;
            _cameras = cameras;

            CreateContextMenuItems();

            // The default view is shared by all bindings to WorkTimeTrackingItems, so the
            // LocalDate grouping and the filter apply wherever the collection is shown.
            CollectionItems = System.Windows.Data.CollectionViewSource.GetDefaultView(WorkTimeTrackingItems);
            CollectionItems.GroupDescriptions.Add(new PropertyGroupDescription("LocalDate"));
            CollectionItems.Filter = IsSuitableReportItem;
            CollectionItems.Refresh();
        }

        public void Clear()
        {
            // Items are disposed before removal, so callers must not keep using old items.
            // UpdateCamerasStrings runs here so the camera text follows the zones selected at each
            // rebuild.
            foreach (var item in WorkTimeTrackingItems)
                item.Dispose();

            WorkTimeTrackingItems.Clear();
            ViolationsCount = 0;
            UpdateCamerasStrings();
        }

        public void FillRecords(List<FaceRecord> faces, List<WorkTimeTrackingFaceRecord> faceReportRecords,
            List<WorkTimeZone> workTimeZones, DateTime startDate, DateTime endDateTimeUtc, DateTime buildStartDateTime)
        {
            _buildStartDateTime = buildStartDateTime;
            // Converted once to local time because records are compared by DateTimeLocal; its date
            // is the last day visited, inclusive.
            _filtersEndDateTimeLocal = endDateTimeUtc.ToLocalTime();
            var items = new List<WorkTimeTrackingReportItemVm>();
            var endDate = _filtersEndDateTimeLocal.Date;
            // Each pass covers the half-open window from date to date plus one day. For example,
            // with startDate at midnight and an end on the third day after it, there are four
            // passes, the last one covering that partial day.
            for (var date = startDate; date <= endDate; date = date.AddDays(1))
            {
                var nextDay = date.AddDays(1);
                // Lazy query; it is enumerated again by the face lookup below and once per face in
                // GetFacesInCurrentDay.
                var recordsInCurrentDay = faceReportRecords.Where(r => r.DateTimeLocal >= date && r.DateTimeLocal < nextDay);

                // Keeps a face only if at least one of its records falls in this day, so a day
                // with no records adds no items.
                var facesInCurrentDay = faces
                    .Where(f => recordsInCurrentDay.Select(r => r.Id).Contains(f.Id));

                var faceAndViolationsInfoList = GetFacesInCurrentDay(recordsInCurrentDay, facesInCurrentDay, workTimeZones, date);
                items.AddRange(faceAndViolationsInfoList);
            }

            // All items are built first, and the collection is replaced in one step inside
            // Invoking.InvokeIfRequired: old items are cleared and disposed just before the new
            // ones are added.
            Invoking.InvokeIfRequired(() =>
            {
                Clear();
                WorkTimeTrackingItems.AddRange(items);
            });
        }

        /// <summary>
        /// Rejects records later than the cap and records from cameras outside the zone, so each
        /// zone sees only its own cameras.
        /// </summary>
        private static bool IsFaceRecordValid(WorkTimeTrackingFaceRecord record, WorkTimeZone zone,
            DateTime maxPossibleOutDateTimeLocal)
        {
            if (record.DateTimeLocal > maxPossibleOutDateTimeLocal)
                return false;

            return zone.GetCameras().Contains(record.ChannelId);
        }

        private IEnumerable<WorkTimeTrackingReportItemVm> GetFacesInCurrentDay(
            IEnumerable<WorkTimeTrackingFaceRecord> recordsInCurrentDay,
            IEnumerable<FaceRecord> facesInCurrentDay, IReadOnlyCollection<WorkTimeZone> workTimeZones,
            DateTime date)
        {
            var faceAndViolationsInfoList = new List<WorkTimeTrackingReportItemVm>();
            foreach (var face in facesInCurrentDay)
            {
                // Reverse flips the incoming record order for this face, and the pairing below
                // walks the records in that order, expecting an entry before its exit.
                var faceRecordsInCurrentDay = recordsInCurrentDay
                    .Where(rec => rec.Id == face.Id)
                    .Reverse();

                var item = new WorkTimeTrackingReportItemVm(face)
                {
                    LocalDate = date,
                    TimeFrom = _settings.TimeSelectorFrom,
                    TimeTo = _settings.TimeSelectorTo,
                };
                // A zero minimum or maximum in settings counts as not set, and the item keeps its
                // own value for that bound.
                if (_settings.MinInterval.TotalMinutes != 0)
                    item.MinInterval = _settings.MinInterval;
                if (_settings.MaxInterval.TotalMinutes !=0)
                    item.MaxInterval = _settings.MaxInterval;

                FillFaceInZoneIntervals(workTimeZones, faceRecordsInCurrentDay, item, date); 
                faceAndViolationsInfoList.Add(item);
            }

            return faceAndViolationsInfoList;
        }

        private void FillFaceInZoneIntervals(IEnumerable<WorkTimeZone> workTimeZones,
            IEnumerable<WorkTimeTrackingFaceRecord> faceRecords, WorkTimeTrackingReportItemVm item, DateTime date)
        {
            var endOfDay = date.AddDays(1);
            var maxPossibleOutDateTimeLocal = GetMaxPossibleOutDateTimeLocal(endOfDay);

            foreach (var zone in workTimeZones)
            {
                // Even when no record matches a zone, an empty WorkTimeIntervalsInZone is still
                // added, so FaceInZoneIntervals holds one entry per zone in the given order.
                var recordsWithCurrentZone = faceRecords.Where(f => IsFaceRecordValid(f, zone, maxPossibleOutDateTimeLocal));
                // Only the zone selected in settings writes the item's first entrance and last
                // exit, so the other zones never overwrite them.
                var needFillFirstEnterAndLastExit = zone.ZoneId == _settings.SelectedItem.WorkTimeZone.ZoneId;
                var workTimeIntervals = GetWorkTimeIntervalsInZone(zone, date, maxPossibleOutDateTimeLocal, recordsWithCurrentZone, item, needFillFirstEnterAndLastExit);
                item.FaceInZoneIntervals.Add(workTimeIntervals);
            }
        }

        private WorkTimeIntervalsInZone GetWorkTimeIntervalsInZone(WorkTimeZone zone, DateTime date,
            DateTime maxPossibleOutDateTimeLocal, IEnumerable<WorkTimeTrackingFaceRecord> faceRecords,
            WorkTimeTrackingReportItemVm item, bool needFillFirstAndLast)
        {
            var workTimeIntervalsInZone = new WorkTimeIntervalsInZone(zone);
            var faceRecordsCount = faceRecords.Count();
            var faceRecordsArray = faceRecords.ToArray();


            // Each pass starts at one record, GetExitDateTime moves index to the exit that closes
            // the interval, and index++ steps past it. For In 8:00, Out 12:00, Out 12:05, In
            // 13:00, Out 17:00, the first pass pairs 8:00 with 12:05 and moves index to 2, then 3.
            // The second pass pairs 13:00 with 17:00 and ends the loop.
            for (var index = 0; index < faceRecordsCount; index++)
            {
                var isEntryCamera = GetEnterDateTime(faceRecordsArray, index, zone, out var currentDateTime, item, needFillFirstAndLast);
                var exitDateTime = GetExitDateTime(faceRecordsArray, ref index, faceRecordsCount, zone,
                    maxPossibleOutDateTimeLocal, item, needFillFirstAndLast);
                // When the starting record is an exit rather than an entry, the interval has only
                // an end time.
                var interval = isEntryCamera
                    ? new WorkTimeIntervalVm(currentDateTime.Value, exitDateTime)
                    : new WorkTimeIntervalVm(exitDateTime);
                workTimeIntervalsInZone.Intervals.Add(interval);
            }

            return workTimeIntervalsInZone;
        }

        private DateTime GetExitDateTime(WorkTimeTrackingFaceRecord[] faceRecordsArray, ref int index,
            int faceRecordsCount, WorkTimeZone zone, DateTime maxPossibleOutDateTimeLocal,
            WorkTimeTrackingReportItemVm item, bool needFillLastExit)
        {
            // With no exit found, the interval ends at the cap and index is left at
            // faceRecordsCount, which stops the caller's loop.
            var exitDateTime = maxPossibleOutDateTimeLocal;
            if (!TryGetIntervalsEndIndex(ref index, faceRecordsCount, faceRecordsArray, zone))
            {
                if (needFillLastExit)
                    item.DateTimeLastExit = null;
            }
            else
            {
                exitDateTime = faceRecordsArray[index].DateTimeLocal;
                // Overwritten for every interval, so after the loop it holds the last interval's
                // exit. It is reset to null when that last interval has no exit.
                if (needFillLastExit)
                    item.DateTimeLastExit = exitDateTime;
            }
            return exitDateTime;
        }

         private bool GetEnterDateTime(WorkTimeTrackingFaceRecord[] faceRecordsArray, int index, WorkTimeZone zone,
            out DateTime? currentDateTime, WorkTimeTrackingReportItemVm item, bool needFillFirstEnter)
        {
            var record = faceRecordsArray[index];
            var isEntryCamera = zone.InCameraIds.Contains(record.ChannelId);
            currentDateTime = null;
            if (isEntryCamera)
            {
                currentDateTime = record.DateTimeLocal;
                // Set only once, so the first entry record seen for the selected zone wins.
                if (!item.DateTimeFirstEntrance.HasValue && needFillFirstEnter)
                    item.DateTimeFirstEntrance = currentDateTime;
            }
            return isEntryCamera;
        }

        /// <summary>
        /// Scans from index for the last exit in the first run of exit records; an entry met before
        /// any exit is skipped. On success, index points at that exit; otherwise index becomes
        /// faceRecordsCount and false is returned. For In, Out, Out, In starting at 0, index ends
        /// at 2.
        /// </summary>
        public bool TryGetIntervalsEndIndex(ref int index, int faceRecordsCount,
            WorkTimeTrackingFaceRecord[] faceRecords, WorkTimeZone zone)
        {
            var indexStart = index;
            index = faceRecordsCount;
            for (var i = indexStart; i < faceRecordsCount; i++)
            {
                var current = faceRecords[i];

                if (zone.OutCameraIds.Contains(current.ChannelId))
                    index = i;

                // An entry stops the scan only after an exit has been seen, so a camera listed as
                // both in and out ends the scan at its own record.
                if (zone.InCameraIds.Contains(current.ChannelId) && index != faceRecordsCount)
                    break;
            }

            return index != faceRecordsCount;
        }

        private void CreateContextMenuItems()
        {
            ContextMenuItems.Clear();
            // A single item using the runConfig action with a localized label; its handler
            // forwards the selection through OpeningIndividualReport.
            var openReport = ContextMenuItem.CreateContextMenuItem(Localization.Strings.GUI.CrowdCounter.MainWindowCC.ButtonBuildReport, ContextMenuAction.runConfig, true);
            openReport.ActionExecuted += OpenIndividualReport;
            ContextMenuItems.Add(openReport);
        }

        private void OpenIndividualReport(ContextMenuAction ca)
        {
            if (SelectedItem != null)
                OpeningIndividualReport?.Invoke(SelectedItem);
        }

        private void UpdateCamerasStrings()
        {
            // Only zones marked IsSelected contribute, and their camera ids are merged. Each
            // camera in _cameras is tested once, so repeated ids do not repeat a camera in the
            // strings.
            var zones = _settings.WorkTimeZones.Where(w => w.IsSelected).Select(z => z.WorkTimeZone);
            var inCamerasIds = new List<Guid>();
            var outCamerasIds = new List<Guid>();
            foreach (var z in zones)
            {
                inCamerasIds.AddRange(z.InCameraIds);
                outCamerasIds.AddRange(z.OutCameraIds);
            }

            var inCameras = _cameras.Where(c => inCamerasIds.Contains(c.Id));
            var outCameras = _cameras.Where(c => outCamerasIds.Contains(c.Id));
            EnterCameras = inCameras.GetCamerasString();
            ExitCameras = outCameras.GetCamerasString();
        }

        /// <summary>
        /// View filter that also changes state: it stores the selected zone on the item as
        /// FilterZone and, for each accepted item, adds one to ViolationsCount per set violation
        /// flag. Items are hidden when no zone is selected or the item has no interval in that
        /// zone. They are also hidden when only violations are requested and the item has none.
        /// </summary>
        private bool IsSuitableReportItem(object o)
        {
            var item = o as WorkTimeTrackingReportItemVm;
            var filteringZone = _settings.SelectedItem?.WorkTimeZone;
            if (filteringZone == null || item == null)
                return false;
            item.FilterZone = filteringZone;
            var include = item.FaceInZoneIntervals
                .Where(f => f.Zone.ZoneId == filteringZone.ZoneId)
                .Any(f => f.Intervals.Any());

            if (_settings.IsOnlyViolations)
                include = include && (item.IsViolationTimeTo || item.IsViolationTimeFrom || item.IsViolationInterval);

            if (!include)
                return false;

            if (item.IsViolationInterval)
                ViolationsCount++;
            if (item.IsViolationTimeFrom)
                ViolationsCount++;
            if (item.IsViolationTimeTo)
                ViolationsCount++;

            return true;
        }

        /// <summary>
        /// Returns the earliest of day end, filter end and build start. For a day ending at
        /// midnight, a filter end of 18:00 that day and a build start of 17:00, the cap is 17:00,
        /// so an entry with no exit runs to 17:00.
        /// </summary>
        private DateTime GetMaxPossibleOutDateTimeLocal(DateTime endOfDay)
        {
            var minDate = endOfDay <= _filtersEndDateTimeLocal
                ? endOfDay
                : _filtersEndDateTimeLocal;

            return minDate > _buildStartDateTime
                ? _buildStartDateTime
                : minDate;
        }
    }
}
