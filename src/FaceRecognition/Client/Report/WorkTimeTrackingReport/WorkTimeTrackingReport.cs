/*
 * Builds a work-time tracking report from face-recognition events. Initialize must run first: it
 * creates the face context and all views, view models, the archive provider and the exporter. Each
 * build starts a long-running task that filters the face database by name and groups. It then
 * pages the event archive backwards from the end time in chunks of 100. Provider callbacks feed
 * InsertNewItemsFromArchive, which requests the next page until the begin time is reached and then
 * fills the presentation view model. The cancellation source, date bounds and record lists are
 * shared across these callbacks, and Reinitialize rebuilds everything when the settings view model
 * reports a change of database.
 */
namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    using Gardalor;
    using Gardalor.Archiving;
    using Gardalor.GUI;
    using Gardalor.GUI.Reports;

    using FaceRecognition.Client.Common;
    using FaceRecognition.Client.Visualizing;
    using FaceRecognition.Common;
    using FaceRecognition.Settings;

    using GUISDK;
    using GUISDK.Controls;
    using GUISDK.Helpers;
    using GUISDK.Reports;

    using Localization;
    using Strings = Localization.Strings;

    using Brushes = System.Windows.Media.Brushes;

    /// <summary>
    /// Отчёт "Учёт рабочего времени"
    /// </summary>
    internal abstract class WorkTimeTrackingReport : BasePluginReport<WorkTimeReportFilterParams>
    {
        #region Fields

        /// <summary>
        /// Cписк найденных и отфильтрованных записей
        /// </summary>
        private List<FaceRecord> _faceRecords = new List<FaceRecord>();

        /// <summary>
        /// Cписок записей из архива
        /// </summary>
        private List<WorkTimeTrackingFaceRecord> _archiveRecords = new List<WorkTimeTrackingFaceRecord>();

        #endregion

        #region Fields

        /// <summary>
        /// Идентификатор плагина распознавания лиц
        /// </summary>
        public abstract Guid FacePluginId { get; }

        /// <summary>
        /// Провайдер архива
        /// </summary>
        private FaceReportArchiveProvider _archiveProvider;

        /// <summary>
        /// Токен отмены (Необходим для остановки всех операций)
        /// </summary>
        private CancellationTokenSource _cancellationToken;

        /// <summary>
        /// Начальная дата поиска
        /// </summary>
        private DateTime _dateTimeBeginUtc;

        /// <summary>
        /// Дата окончания поиска
        /// </summary>
        private DateTime _dateTimeEndUtc;

        /// <summary>
        /// Время запуска построения отчёта
        /// </summary>
        private DateTime _buildStartDateTime;

        /// <summary>
        /// Зоны учёта рабочего времени
        /// </summary>
        private List<WorkTimeZone> _workTimeZones;

        /// <summary>
        /// задача, применяющая фильтр
        /// </summary>
        private Task _applyFilter;

        /// <summary>
        /// вьюха настроек отчета
        /// </summary>
        private WorkTimeTrackingReportSettings _workTimeTrackingReportSettings;

        /// <summary>
        /// вьюмодель настроек отчета
        /// </summary>
        private WorkTimeTrackingReportSettingsVm _reportSettingsVm;

        /// <summary>
        /// вьюмодель отчета "Учёт рабочего времени"
        /// </summary>
        private WorkTimeTrackingPresentationVm _reportVm;

        /// <summary>
        /// вьюха отчета "Учёт рабочего времени"
        /// </summary>
        private WorkTimeTrackingReportPresentation _presentation;

        /// <summary>
        /// вьюха отчёта по сотруднику
        /// </summary>
        private WorkTimeIndividualReport _individualReport;
        
        /// <summary>
        /// вьюмодель отчёта по сотруднику
        /// </summary>
        private WorkTimeIndividualReportVm _individualReportVm;

        /// <summary>
        /// Экспортёр
        /// </summary>
        private WorkTimeTrackingReportExporter _exporter;

        /// <summary>
        /// Контекст плагина распознавания лиц
        /// </summary>
        private IFaceContext _faceContext;

        /// <summary>
        /// Экземпляр Gardalor.IPluginClientToolSet
        /// </summary>
        private IPluginClientToolSet _pluginToolSet;

        #endregion

        #region Base report members

        /// <inheritdoc />
        public override string ButtonReportText => Strings.AutoVPRSPlugin.Reports.CarReportButton;

        /// <inheritdoc />
        public override bool IsAutoBuildReportAtStartup => false;

        /// <inheritdoc />
        public override bool IsReportContentScrollDisabled => true;

        /// <inheritdoc />
        public override object GetSettingsControl()
        {
            // Returns the view created in CreateSettingsReport, which is null before Initialize
            // and a new instance after each Reinitialize.
            return _workTimeTrackingReportSettings;
        }

        /// <inheritdoc />
        public override object GetPresentationControl()
        {
            return _presentation;
        }

        /// <inheritdoc />
        public override void Initialize(
            IPluginClientToolSet pluginToolSet,
            IPluginReportSettings pluginReportSettings,
            IFullScreenController reportFullScreenController)
        {
            // Both arguments are required; reportFullScreenController is neither checked nor
            // stored.
            if (pluginToolSet == null)
            {
                throw new FaceException(nameof(pluginToolSet) + " is null");
            }

            if (pluginReportSettings == null)
            {
                throw new FaceException(nameof(pluginReportSettings) + " is null");
            }

            _pluginToolSet = pluginToolSet;
            // Reinitialize later replaces this context with one created for the database chosen in
            // the settings.
            _faceContext = FaceContext.Create(FacePluginId, _pluginToolSet, Guid.Empty);

            // Must run after the two assignments above, because CreateSettingsReport reads both
            // _pluginToolSet and _faceContext.
            this.CreateSettingsReport();
        }

        /// <inheritdoc />
        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            // The settings view model both decides readiness and supplies the exception that
            // describes what is missing.
            return !_reportSettingsVm.IsSearchReady(out exception);
        }

        /// <inheritdoc />
        protected override WorkTimeReportFilterParams CreateReportState() => _reportSettingsVm.GetSearchOptions();

        /// <inheritdoc />
        protected override void BuildReportInBackgroundThread(WorkTimeReportFilterParams workTimeReportFilterParams, IReportBuildingContext reportBuildingContext)
        {
            // A fresh source per build means a cancellation raised during an earlier build by
            // OnEndOfItems does not stop this one.
            _cancellationToken = new CancellationTokenSource();

            // Stays false until InsertNewItemsFromArchive finishes filling the report; the early
            // exits in ApplyFilter leave it false.
            _reportSettingsVm.IsReportCreated = false;

            // Drops events collected by a previous build so that they are not counted twice.
            _archiveRecords.Clear();

            // The report view model is bound to the view, so it is cleared on the UI thread.
            Invoking.InvokeIfRequired(() =>
            {
                _reportVm.Clear();
            });

            // The work blocks on the database cache and drives the archive paging, so it runs as a
            // long-running task. This method returns right after Start, and completion is reported
            // later from the ApplyFilter chain.
            _applyFilter = new Task(() =>
            {
                try
                {
                    this.ApplyFilter(workTimeReportFilterParams);
                }
                catch
                {
                    // A failure surfaces as a cancellation exception when the building context
                    // has cancellation requested; otherwise the build is still completed.
                    reportBuildingContext.ThrowIfCancellationRequested();
                    this.RaiseSuccesCompletedSync();
                }
            }, TaskCreationOptions.LongRunning);
            _applyFilter.Start();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Создать вьюхи и вьюмодели для отчёта
        /// </summary>
        private void CreateSettingsReport()
        {
            // If the settings are missing or of another type, the zone list is empty and no
            // cameras are searched.
            GeneralSettings plugin = _pluginToolSet.ConfigReader.FindGeneralPluginSettings(this.FacePluginId) as GeneralSettings;
            _workTimeZones = plugin?.WorkTimeZones ?? new List<WorkTimeZone>();

            // Handlers are detached from the old view model before it is replaced, so a discarded
            // instance can no longer trigger Reinitialize.
            if (_reportSettingsVm != null)
            {
                _reportSettingsVm.ReportChanging -= this.Reinitialize;
            }

            _reportSettingsVm = new WorkTimeTrackingReportSettingsVm(_faceContext, _workTimeZones);
            _workTimeTrackingReportSettings = new WorkTimeTrackingReportSettings { DataContext = _reportSettingsVm };
            _reportSettingsVm.ReportChanging += this.Reinitialize;

            if (_reportVm != null)
            {
                _reportVm.OpeningIndividualReport -= this.OpenIndividualReport;
            }

            // The presentation view model shares the settings view model and its channel list.
            var channels = _reportSettingsVm.GetChannels();
            _reportVm = new WorkTimeTrackingPresentationVm(_reportSettingsVm, channels);
            _reportVm.OpeningIndividualReport += this.OpenIndividualReport;
            _presentation = new WorkTimeTrackingReportPresentation { DataContext = _reportVm };

            // A new source is needed here because the archive provider below is recreated and the
            // build state starts over.
            _cancellationToken = new CancellationTokenSource();

            if (_archiveProvider != null)
            {
                _archiveProvider.NewItemsFromArchive -= this.InsertNewItemsFromArchive;
                _archiveProvider.EndOfItems -= this.OnEndOfItems;
            }

            // The old provider's handlers are removed above so its late callbacks cannot reach
            // this report.
            _archiveProvider = new FaceReportArchiveProvider(_faceContext, _pluginToolSet, true);
            _archiveProvider.NewItemsFromArchive += this.InsertNewItemsFromArchive;
            _archiveProvider.EndOfItems += this.OnEndOfItems;

            // The individual report is recreated together with the other views on every
            // reinitialization.
            _individualReportVm = new WorkTimeIndividualReportVm();
            _individualReport = new WorkTimeIndividualReport { DataContext = _individualReportVm };

            if (_exporter != null)
            {
                _reportSettingsVm.ReportExporting -= _exporter.ExportReport;
            }

            // The exporter is bound to the current pair of view models and is triggered by the
            // settings view model's ReportExporting event.
            _exporter = new WorkTimeTrackingReportExporter(_reportVm, _reportSettingsVm);
            _reportSettingsVm.ReportExporting += _exporter.ExportReport;
        }

        /// <summary>
        /// Применить фильтр в поток
        /// </summary>
        /// <param name="workTimeReportFilterParams">Параметры отчёта</param>
        private void ApplyFilter(WorkTimeReportFilterParams workTimeReportFilterParams)
        {
            if (workTimeReportFilterParams == null)
            {
                return;
            }

            // The filter bounds are local times; the archive search and the paging comparisons use
            // UTC.
            _dateTimeEndUtc = workTimeReportFilterParams.DateTimeEndLocal.ToUniversalTime();
            _dateTimeBeginUtc = workTimeReportFilterParams.DateTimeBeginLocal.ToUniversalTime();

            // Builds the union of zone cameras without duplicates, so zones {A,B} and {B,C} yield
            // [A,B,C].
            var cameras = new List<Guid>();
            foreach (WorkTimeZone zone in _workTimeZones)
            {
                IEnumerable<Guid> selectedCameras = zone.GetCameras().Where(zonesCamera => !cameras.Contains(zonesCamera));
                cameras.AddRange(selectedCameras);
            }

            // Limits the search to those cameras, to the face event id and to the UTC range, with
            // no event categories or initiator types selected.
            var param = new UnifiedLogEventsSearchParams(
                SelectedItemsStrict<Guid>.CreateStrictSelective(cameras),
                SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateNothing(),
                SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { FaceReportArchiveProvider.EventId }),
                _dateTimeBeginUtc,
                _dateTimeEndUtc,
                SelectedItems<Gardalor.RealTimeFrameProviding.EventInitiatorTypes>.CreateNothing(),
                SelectedItems<Guid>.CreateNothing(),
                true,
                0,
                int.MaxValue,
                null);

            var options = new FaceReportSearchOptions(new RawQueryOptions(), param, FilterParameters.GetEmptyFilterParameters());

            // The provider must be configured before the first page request in
            // LoadFaceRecognitionEvents.
            _archiveProvider.SetParams(options, null, true, true, false);
            if (_cancellationToken.IsCancellationRequested)
            {
                this.RaiseSuccesCompletedSync();
                return;
            }

            // Blocks this background thread until the whole cached database is loaded.
            List<FaceRecord> faceRecords = _faceContext.DatabaseCache.GetRecordsAsync().Result.Values.ToList();
            // An empty database ends the build with an empty report.
            if (!faceRecords.Any())
            {
                this.RaiseSuccesCompletedSync();
                return;
            }

            // Filter replaces _faceRecords, so the check below sees the filtered result.
            this.Filter(workTimeReportFilterParams, faceRecords);
            if (!_faceRecords.Any())
            {
                this.RaiseSuccesCompletedSync();
                return;
            }

            // Recorded just before paging starts and passed on to FillRecords.
            this._buildStartDateTime = DateTime.Now;
            // Paging starts at the end of the range and moves towards the begin time.
            this.LoadFaceRecognitionEvents(_dateTimeEndUtc);
        }

        /// <summary>
        /// Фильтрация базы
        /// </summary>
        /// <param name="workTimeReportFilterParams">Параметры фильтрации</param>
        /// <param name="faceRecords">База</param>
        private void Filter(WorkTimeReportFilterParams workTimeReportFilterParams, List<FaceRecord> faceRecords)
        {
            string filterName = workTimeReportFilterParams.Name;
            List<Guid> groupsIds = workTimeReportFilterParams.Groups;

            // A record matches when the filter text appears, ignoring case, in its first name,
            // last name or patronymic.
            _faceRecords = faceRecords.FindAll(
                r => r.FirstName.ContainsInvariantIgnoreCase(filterName) ||
                     r.LastName.ContainsInvariantIgnoreCase(filterName) ||
                     r.Patronymic.ContainsInvariantIgnoreCase(filterName));

            // An empty group selection means no group restriction is applied.
            if (!groupsIds.Any())
            {
                return;
            }

            // A record is kept if any of its groups is selected; with [G1,G2] selected, a record
            // in G2 and G5 stays.
            _faceRecords = _faceRecords.FindAll(r => r.Groups.Any(g => groupsIds.Contains(g.Id)));
        }

        /// <summary>
        /// Построить список событий Распознавания лица для построения отчета.
        /// </summary>
        /// <param name="dateTimeEndUtc">Время конца</param>
        private void LoadFaceRecognitionEvents(DateTime dateTimeEndUtc)
        {
            // Once cancelled, no further page is requested and the paging chain stops here.
            if (_cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Asks for up to 100 items older than the given time, newest first. The results arrive
            // through NewItemsFromArchive in InsertNewItemsFromArchive, which calls back here for
            // the next page.
            _archiveProvider.GetArchiveItemsSortByDesc(dateTimeEndUtc, 100);
        }

        /// <summary>
        /// Обработать окончание просмотра архива
        /// </summary>
        /// <param name="obj">Статус запроса к архиву</param>
        private void OnEndOfItems(StatusOfArchiveRequest obj)
        {
            // Only a Canceled status stops paging; other statuses leave the chain to end on its
            // own.
            if (obj == StatusOfArchiveRequest.Canceled)
            {
                _cancellationToken.Cancel();
            }
        }

        /// <summary>
        /// Вставляет в основное представление новые записи из архива
        /// </summary>
        /// <param name="scrollableListViewItems">Новые записи из архива</param>
        private void InsertNewItemsFromArchive(List<IScrollableListViewItem> scrollableListViewItems)
        {
            // Only catalogued face items are collected. If a page boundary returns the same event
            // again, the check on Id plus local time keeps a single copy.
            foreach (FaceViewerItemVm faceRecord in scrollableListViewItems.OfType<FaceViewerItemVm>().Where(@record => @record.HasInCatalog))
            {
                if (!_archiveRecords.Any(r => r.Id == faceRecord.Id && r.DateTimeLocal == faceRecord.DateTimeLocal))
                {
                    var item = new WorkTimeTrackingFaceRecord(faceRecord);
                    _archiveRecords.Add(item);
                }
            }

            // The next page ends at the oldest item of this page, counting items skipped by the
            // filter above.
            DateTime? dateTimeEndUtcNew = scrollableListViewItems.LastOrDefault()?.DateTimeLocal.ToUniversalTime();

            // An empty page means the archive is exhausted. Paging then stops and the report is
            // filled with what was collected.
            if (dateTimeEndUtcNew == null)
            {
                dateTimeEndUtcNew = _dateTimeBeginUtc;
            }

            // With begin at 08:00, an oldest item at 09:15 requests the next page ending at 09:15.
            // An oldest item at 07:50 stops paging and the report is filled.
            if (dateTimeEndUtcNew > _dateTimeBeginUtc && !_cancellationToken.IsCancellationRequested)
            {
                this.LoadFaceRecognitionEvents(dateTimeEndUtcNew.Value);
                return;
            }

            // The lower bound is midnight of the begin day in local time, while the upper bound
            // keeps its time of day.
            DateTime minDate = _dateTimeBeginUtc.ToLocalTime().Date;
            DateTime maxDate = _dateTimeEndUtc.ToLocalTime();

            // Sorted newest first before being handed to the presentation view model.
            _archiveRecords = _archiveRecords.OrderByDescending(r => r.DateTimeLocal).ToList();
            _reportVm.FillRecords(_faceRecords, _archiveRecords, _workTimeZones, minDate, maxDate, this._buildStartDateTime);
            _archiveRecords.Clear();
            // This is the only path that marks the report as created.
            _reportSettingsVm.IsReportCreated = true;
            this.RaiseSuccesCompletedSync();
        }

        /// <summary>
        /// Показать отчёт по сотруднику
        /// </summary>
        /// <param name="faceRecord">Запись, для которой создавать отчёт</param>
        private void ShowIndividualReport(FaceRecord faceRecord)
        {
            // The window is created and shown modally on the UI thread, so the call returns only
            // after it is closed.
            Invoking.InvokeIfRequired(() =>
            {
                var styledWindow = new McStyledWindow
                {
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Content = _individualReport,
                    Title = $"{Strings.FaceRecognitionPlugin.Reports.WorkTimeTracking}. {faceRecord.LastName}",
                    Owner = _presentation.FindAncestor<Window>()
                };

                styledWindow.ShowDialog();
                // A WPF element can have only one parent, so the shared _individualReport is
                // detached here to be hosted again by the next window.
                styledWindow.Content = null;
            });
        }

        /// <summary>
        /// Открыть отчёт по сотруднику
        /// </summary>
        /// <param name="item">Запись, для которой необходимо открыть отчёт</param>
        private void OpenIndividualReport(WorkTimeTrackingReportItemVm item)
        {
            // A null item opens no window.
            if (item == null)
            {
                return;
            }

            // The view model is built before the window is shown, so the dialog opens with the
            // selected employee's data.
            _individualReportVm.BuildIndividualReport(item);
            this.ShowIndividualReport(item.FaceRecord);
        }

        private void Reinitialize()
        {
            // The new context must exist before CreateSettingsReport, which passes it to the new
            // view models and provider; the host is then told the settings controls changed.
            _faceContext = FaceContext.Create(_reportSettingsVm.CurrentDatabase, this._pluginToolSet);
            this.CreateSettingsReport();
            this.RaiseSettingsChanged();
        }

        #endregion
    }
}
