/*
 * Keeps a live, newest-first list of detected faces for one video channel, filled from archive
 * queries and from incoming detections, and builds the context menu for the selected face. Archive
 * loading goes through LoadElements, then StartLoadElementsWhileNotSuccessAsync and
 * TryLoadElements into AddFaceRecord. Live detections also enter through AddFaceRecord: while the
 * user has a face selected or unseen faces are pending, they are buffered in _cachedItems and
 * counted in NewFacesCount. OnUpdateFaces later merges that buffer into Items. Face database
 * changes rewrite names and groups on the shown items, and visualizer parameters decide filtering
 * and item sizes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.Report;
using FaceRecognition.Common;
using FaceRecognition.Events;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;

namespace FaceRecognition.Client.Visualizing
{
    /// <summary>
    /// Must be disposed to detach from the database presenter's FaceDatabaseModified event, which
    /// the constructor subscribes to.
    /// </summary>
    internal class FaceViewerPanelVm : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Passed as the request size of each archive query, so one load pass adds at most this
        /// many events.
        /// </summary>
        private const int MaxArchiveRequestItemsCount = 5;
        /// <summary>
        /// Upper bound of the auto-selection suppression window; RaiseItemAutoSelectedIfRequired
        /// honours a pending suppression only while its remaining time is below this.
        /// </summary>
        private const int DisableAutoSelectionMaxSeconds = 60;
        private const int MaxFacesCount = 100;
        /// <summary>
        /// Caps only the displayed counter. The buffer is capped separately at MaxFacesCount, so
        /// 150 buffered arrivals show 150 new faces while only the last 100 are kept.
        /// </summary>
        private const int MaxNewFacesCount = 999;
        /// <summary>
        /// Base widths used by UpdateItemWidth, each scaled by ItemHeight/90.
        /// </summary>
        private const int MiddlePanelWidth = 180;
        private const int MinPanelWidth = 90;
        private const int MaxPanelWidth = 232;
        /// <summary>
        /// Pause between retries of the archive load loop.
        /// </summary>
        private const int TryLoadTimeoutMs = 2 * 1000;
        
        private readonly Guid _channelId;
        private readonly IFaceContext _faceContext;
        private readonly IFaceViewerPanelSizeGetter _faceViewerPanelSizeGetter;

        /// <summary>
        /// Buffer of live detections that arrive while the view is frozen, held oldest first and
        /// trimmed from the front; OnUpdateFaces drains it.
        /// </summary>
        private readonly ObservableCollection<FaceViewerPanelItemVm> _cachedItems;
        /// <summary>
        /// Guards _cachedItems and NewFacesCount between buffering in AddFaceRecord and draining in
        /// OnUpdateFaces.
        /// </summary>
        private readonly object _lockObj = new object();
        private readonly NotificationPanelVm _notificationVm;

        /// <summary>
        /// Starts at the current time, so the remaining suppression is not positive and
        /// auto-selection is not suppressed until DisabeTemporallyAutoSelection is called.
        /// </summary>
        private DateTime _disableAutoSelectionFinishTime = DateTime.UtcNow;

        private static readonly Guid EventId = new Guid("427F1CC3-2C2F-4F50-8865-56AE99C3610D");

        /// <summary>
        /// Starts true so the first load pass runs. It is set false only after a pass succeeds, and
        /// true again on a license failure.
        /// </summary>
        private bool _isLoadingErrorDetected = true;
        /// <summary>
        /// Index of the last non-null selection in Items, handed to the reports window by
        /// OpenReports.
        /// </summary>
        private int _lastSelectedItemIndex;

        /// <summary>
        /// Kept as fields so ClearContextMenuItems can unsubscribe their handlers before the menu
        /// is rebuilt.
        /// </summary>
        private ContextMenuItem _editRecord;
        private ContextMenuItem _createRecord;
        private ContextMenuItem _addPhoto;
        private ContextMenuItem _openArchive;

        public FaceViewerPanelVm(Guid channelId, IFaceContext faceContext, IFaceViewerPanelSizeGetter faceViewerPanelSizeGetter, NotificationPanelVm notificationVm)
        {
            _channelId = channelId;
            _faceContext = faceContext;
            _faceViewerPanelSizeGetter = faceViewerPanelSizeGetter;
            _notificationVm = notificationVm;

            ScrollToBeginningAvailable = true;

            Items = new ObservableCollection<FaceViewerPanelItemVm>();

            ContextMenuItems = new ObservableCollection<ContextMenuItem>();

            CanAccessForEditingDatabase = faceContext.PluginToolSet.CanAccessEditingAnalystPluginsInClient;

            ScrollToBeginningCommand = new RelayCommand(ScrollToBeginning);
            OpenReportsCommand = new RelayCommand(OpenReports);
            OpenFaceDatabaseCommand = new RelayCommand(OpenFaceDatabase);
            ShowSettingsEditorCommand = new RelayCommand(OnSettingsEditorShowing);
            UpdateFacesCommand = new RelayCommand(OnUpdateFaces);

            _cachedItems = new ObservableCollection<FaceViewerPanelItemVm>();

            // Paired with the unsubscription in Dispose; without it this view model keeps reacting
            // to database changes after it is dismissed.
            _faceContext.DatabasePresenter.FaceDatabaseModified += OnFaceDatabaseModified;

            CanUseDatabase = _faceContext.PluginToolSet.CanUseDatabase;
        }

        public event Action SelectedElementChanged;
        public event Action<string> ShowError;

        public event Action ScrollToBeginningClicked;
        public event Action SettingsEditorShowing;
        public event Action ArchiveOpening;

        public event Action MiniDossierMustBeClosed;

        public double OneItemHeight => _faceViewerPanelSizeGetter.OneItemHeight;

        public bool CanUseReports => _faceContext.PluginToolSet.CanUseReports;

        #region Properties

        /// <summary>
        /// Setting this to false in any form, including false to false, raises
        /// MiniDossierMustBeClosed.
        /// </summary>
        public bool IsFaceUpdateStopped
        {
            get => NotifyPropertyGet(() => IsFaceUpdateStopped);
            set
            {
                NotifyPropertySet(() => IsFaceUpdateStopped, value);

                if (!IsFaceUpdateStopped)
                {
                    MiniDossierMustBeClosed?.Invoke();
                }
            }
        }
        /// <summary>
        /// Reset to false after each insertion into Items and after the buffer is flushed.
        /// </summary>
        public bool NeedFaceUpdateStoppedByScrolling { get; set; }

        public bool OnlyIdentifiedFaces
        {
            get => NotifyPropertyGet(() => OnlyIdentifiedFaces);
            set => NotifyPropertySet(() => OnlyIdentifiedFaces, value);
        }

        public bool AreFacesDisplayed
        {
            get => NotifyPropertyGet(() => AreFacesDisplayed);
            set => NotifyPropertySet(() => AreFacesDisplayed, value);
        }

        public FacePanelAdditionalInfoTypes PanelAdditionalInfoTypes
        {
            get => NotifyPropertyGet(() => PanelAdditionalInfoTypes);
            private set => NotifyPropertySet(() => PanelAdditionalInfoTypes, value);
        }

        public int NewFacesCount
        {
            get => NotifyPropertyGet(() => NewFacesCount);
            set => NotifyPropertySet(() => NewFacesCount, value);
        }

        public bool LicenseErrorDetected
        {
            get => NotifyPropertyGet(() => LicenseErrorDetected);
            set => NotifyPropertySet(() => LicenseErrorDetected, value);
        }

        public bool DatabaseUpdateInProgress
        {
            get => NotifyPropertyGet(() => DatabaseUpdateInProgress);
            set => NotifyPropertySet(() => DatabaseUpdateInProgress, value);
        }

        public ObservableCollection<FaceViewerPanelItemVm> Items
        {
            get => NotifyPropertyGet(() => Items);
            set => NotifyPropertySet(() => Items, value);
        }

        /// <summary>
        /// A null selection closes the mini dossier and leaves the context menu as it is. A
        /// non-null selection records its index and rebuilds the menu for that item.
        /// </summary>
        public FaceViewerPanelItemVm SelectedItem
        {
            get => NotifyPropertyGet(() => SelectedItem);
            set
            {
                NotifyPropertySet(() => SelectedItem, value);

                if (SelectedItem == null)
                {
                    MiniDossierMustBeClosed?.Invoke();

                    return;
                }

                // IndexOf returns -1 when the value is not in Items, and that -1 is then what
                // OpenReports passes on.
                _lastSelectedItemIndex = Items.IndexOf(SelectedItem);
                CreateContextMenuItems();
            }
        }

        public bool CanAccessForEditingDatabase
        {
            get => NotifyPropertyGet(() => CanAccessForEditingDatabase);
            set => NotifyPropertySet(() => CanAccessForEditingDatabase, value);
        }

        public bool SyncStarted
        {
            get => NotifyPropertyGet(() => SyncStarted);
            set => NotifyPropertySet(() => SyncStarted, value);
        }

        public bool ScrollToBeginningAvailable
        {
            get => NotifyPropertyGet(() => ScrollToBeginningAvailable);
            set => NotifyPropertySet(() => ScrollToBeginningAvailable, value);
        }

        public bool ShowAgeAndGender
        {
            get => NotifyPropertyGet(() => ShowAgeAndGender);
            set => NotifyPropertySet(() => ShowAgeAndGender, value);
        }

        public bool ShowEmotion
        {
            get => NotifyPropertyGet(() => ShowEmotion);
            set => NotifyPropertySet(() => ShowEmotion, value);
        }

        public bool CanUseDatabase
        {
            get => NotifyPropertyGet(() => CanUseDatabase);
            set => NotifyPropertySet(() => CanUseDatabase, value);
        }

        public ICommand ScrollToBeginningCommand { get; }
        public ICommand OpenReportsCommand { get; }
        public ICommand OpenFaceDatabaseCommand { get; }
        public ICommand ShowSettingsEditorCommand { get; }

        public bool ShowAdditionalInfo
        {
            get => NotifyPropertyGet(() => ShowAdditionalInfo);
            set => NotifyPropertySet(() => ShowAdditionalInfo, value);
        }

        /// <summary>
        /// Each change of height recomputes ItemWidth, so callers set the display flags before the
        /// height.
        /// </summary>
        public double ItemHeight
        {
            get => NotifyPropertyGet(() => ItemHeight);
            set
            {
                NotifyPropertySet(() => ItemHeight, value);
                UpdateItemWidth();
            }
        }

        public double ItemWidth
        {
            get => NotifyPropertyGet(() => ItemWidth);
            set => NotifyPropertySet(() => ItemWidth, value);
        }

        public ObservableCollection<ContextMenuItem> ContextMenuItems { get; }

        public ICommand UpdateFacesCommand { get; }
        #endregion

        /// <summary>
        /// Clears the menu as well, which also detaches this object's handlers from the menu items.
        /// </summary>
        public void Dispose()
        {
            if (_faceContext?.DatabasePresenter != null)
            {
                _faceContext.DatabasePresenter.FaceDatabaseModified -= OnFaceDatabaseModified;
            }

            ClearContextMenuItems();
        }

        /// <summary>
        /// Adds one face either to the frozen buffer or directly to Items. With selectNewRecord
        /// false, as used by archive loading and the buffer flush, the item is always placed into
        /// Items in time order.
        /// </summary>
        public void AddFaceRecord(FaceViewerPanelItemVm faceItem, bool selectNewRecord = false, bool shouldDeleteLastItem = false)
        {
            // Freezing applies only to live arrivals (selectNewRecord) while something is selected
            // or unseen faces already exist, so the list does not move under the user.
            if ((NewFacesCount != 0 || SelectedItem != null) && selectNewRecord)
            {
                // Filtered before counting so NewFacesCount only counts faces that would actually
                // be shown.
                if (!faceItem.HasInCatalog && OnlyIdentifiedFaces)
                {
                    return;
                }

                lock (_lockObj)
                {
                    if (NewFacesCount < MaxNewFacesCount)
                    {
                        NewFacesCount++;
                    }

                    _cachedItems.Add(faceItem);
                    // Keeps the cache at no more than MaxFacesCount entries by dropping the oldest.
                    if (_cachedItems.Count > MaxFacesCount)
                    {
                        _cachedItems.RemoveAt(0);
                    }
                }

                return;
            }

            // Items are ordered newest first. The index ends one past the last item newer than the
            // new face: for existing times [10, 8, 5] and a new 7, it becomes 2, giving [10, 8, 7,
            // 5].
            _faceViewerPanelSizeGetter.ApplyVisualizerParams();

            var index = 0;

            for (var i = 0; i < Items.Count; i++)
            {
                if (faceItem.DateTime < Items[i].DateTime)
                {
                    index = i + 1;
                }
            }

            var needItemToAddToUi = !OnlyIdentifiedFaces || faceItem.HasInCatalog;
            // Skips a face whose DateTime and Id match an item already shown, which covers the
            // same event arriving from both archive and live feed, and also skips unidentified
            // faces in identified-only mode.
            if (Items.Any(a => a.DateTime == faceItem.DateTime && a.Id == faceItem.Id) || !needItemToAddToUi)
            {
                return;
            }

            faceItem.ShowAdditionalInfo = ShowAdditionalInfo;

            Items.Insert(index, faceItem);

            // Only the buffer flush passes shouldDeleteLastItem, trimming the oldest (last) item
            // to keep at most MaxFacesCount shown.
            if (shouldDeleteLastItem && Items.Count > MaxFacesCount)
            {
                Items.RemoveAt(Items.Count - 1);
            }

            // Live insertions may scroll the view to the top, subject to the suppression window.
            if (selectNewRecord)
            {
                RaiseItemAutoSelectedIfRequired();
            }

            NeedFaceUpdateStoppedByScrolling = false;
        }

        /// <summary>
        /// The SyncStarted guard keeps a second load loop from starting while one is still running;
        /// such a call is dropped rather than queued.
        /// </summary>
        public void LoadElements(bool needToLoadAndAppendAdditionalItems = false)
        {
            if (SyncStarted)
            {
                return;
            }

            StartLoadElementsWhileNotSuccessAsync(needToLoadAndAppendAdditionalItems);
        }

        /// <summary>
        /// Switching the identified-only filter invalidates the shown set, so Items is emptied and
        /// reloaded in append mode from offset zero. The call is dropped if a load is already
        /// running.
        /// </summary>
        public void ApplyVisualizerParams(FaceVisualizerParams faceVisualizerParams)
        {
            AreFacesDisplayed = faceVisualizerParams.ViewMode != FacePanelViewModes.ShowNone;
            ShowAdditionalInfo = faceVisualizerParams.FacePanelAdditionalInfoType != FacePanelAdditionalInfoTypes.OnlyFace;
            if (OnlyIdentifiedFaces != faceVisualizerParams.OnlyIdentifiedFaces)
            {
                OnlyIdentifiedFaces = faceVisualizerParams.OnlyIdentifiedFaces;
                Items.Clear();
                LoadElements(true);
            }

            PanelAdditionalInfoTypes = faceVisualizerParams.FacePanelAdditionalInfoType;
            // Updates only items already shown; later items get the type when they are created or
            // flushed.
            foreach (var faceItem in Items)
            {
                faceItem.FacePanelAdditionalInfoTypes = PanelAdditionalInfoTypes;
            }
            ShowAgeAndGender = faceVisualizerParams.ShowAge;
            ShowEmotion = faceVisualizerParams.ShowEmotion;
            // Flushes any buffered faces so they take the new settings.
            OnUpdateFaces();
        }

        /// <summary>
        /// Suppresses the top scroll on new faces until now + durationSeconds. Given the check in
        /// RaiseItemAutoSelectedIfRequired, a duration of 120 is not honoured until fewer than 60
        /// seconds remain.
        /// </summary>
        public void DisabeTemporallyAutoSelection(double durationSeconds)
        {
            _disableAutoSelectionFinishTime = DateTime.UtcNow.AddSeconds(durationSeconds);
        }

        internal void OnPanelSizeChanged()
        {
            foreach (var item in Items)
            {
                item.ShowAdditionalInfo = ShowAdditionalInfo;
            }

            // Setting ItemHeight also triggers UpdateItemWidth.
            ItemHeight = _faceViewerPanelSizeGetter.OneItemHeight;
        }

        /// <summary>
        /// Picks a base width and scales it by ItemHeight/90. With age or emotion shown and time or
        /// all info, base 232 at height 45 gives 116. With additional info off, 90 overrides any
        /// other choice.
        /// </summary>
        private void UpdateItemWidth()
        {
            var baseWidth = MiddlePanelWidth;

            if ((ShowAgeAndGender || ShowEmotion) &&
                (PanelAdditionalInfoTypes == FacePanelAdditionalInfoTypes.TimeInfo || PanelAdditionalInfoTypes == FacePanelAdditionalInfoTypes.AllInfo))
            {
                baseWidth = MaxPanelWidth;
            }

            if (!ShowAdditionalInfo)
            {
                baseWidth = MinPanelWidth;
            }

            ItemWidth = (baseWidth * ItemHeight) / 90;
        }

        /// <summary>
        /// A value of true both re-arms the retry loop and shows the license message; false clears
        /// the flag so the loop can stop. Messages are only written, never cleared, here.
        /// </summary>
        private void SetLicenseErrorState(bool isLicenseErrorOccured)
        {
            _isLoadingErrorDetected = isLicenseErrorOccured;
            LicenseErrorDetected = isLicenseErrorOccured;

            if (LicenseErrorDetected)
            {
                _notificationVm.ErrorMsg = Strings.FaceRecognitionPlugin.Visualiser.LicenseErrorHeader;
                _notificationVm.HelpMsg = Strings.FaceRecognitionPlugin.Visualiser.LicenseError;
            }
        }

        /// <summary>
        /// Drains the buffer into Items without re-buffering (selectNewRecord false) and trims the
        /// oldest shown items. It then scrolls to the top and clears selection and the frozen
        /// state, which closes the mini dossier.
        /// </summary>
        private void OnUpdateFaces(object o = null)
        {
            if (NewFacesCount == 0)
            {
                return;
            }

            lock (_lockObj)
            {
                NewFacesCount = 0;
                // The buffer is already capped at MaxFacesCount on insert, so this bound is
                // normally the buffer size.
                var count = Math.Min(MaxFacesCount, _cachedItems.Count);
                for (var i = 0; i < count; i++)
                {
                    _cachedItems[i].FacePanelAdditionalInfoTypes = PanelAdditionalInfoTypes;
                    AddFaceRecord(_cachedItems[i], false, true);
                }

                ScrollToBeginningClicked?.Invoke();
                SelectedItem = null;

                IsFaceUpdateStopped = false;
                NeedFaceUpdateStoppedByScrolling = false;

                _cachedItems.Clear();
            }
        }

        /// <summary>
        /// Runs after each database change. It rewrites names, info and groups of shown faces from
        /// the current catalog, and blanks faces no longer in it, removing those in identified-only
        /// mode.
        /// </summary>
        private async void OnFaceDatabaseModified()
        {
            var catalogRecords = await _faceContext.DatabaseCache.GetRecordsAsync();

            var records = new List<FaceViewerPanelItemVm>();
            // Removals are collected and applied after the loop because removing from Items while
            // enumerating it throws.
            foreach (var faceReportRecordVm in Items)
            {
                if (!catalogRecords.ContainsKey(faceReportRecordVm.Id))
                {
                    ClearFaceReportRecordVm(faceReportRecordVm);

                    if (OnlyIdentifiedFaces)
                    {
                        records.Add(faceReportRecordVm);
                    }

                    continue;
                }

                var dbRecord = catalogRecords[faceReportRecordVm.Id];
                faceReportRecordVm.FirstName = dbRecord.FirstName;
                faceReportRecordVm.Patronymic = dbRecord.Patronymic;
                faceReportRecordVm.LastName = dbRecord.LastName;
                faceReportRecordVm.AdditionalInfo = dbRecord.AdditionalInfo;
                faceReportRecordVm.FacePanelAdditionalInfoTypes = PanelAdditionalInfoTypes;

                SetGroupsForViewItem(dbRecord, faceReportRecordVm);

                if (OnlyIdentifiedFaces && !faceReportRecordVm.HasInCatalog)
                {
                    records.Add(faceReportRecordVm);
                }
            }

            if (OnlyIdentifiedFaces)
            {
                foreach (var record in records)
                {
                    Items.Remove(record);
                }
            }
            
            // Tells listeners that the shown data of the selection may have changed.
            SelectedElementChanged?.Invoke();
        }

        /// <summary>
        /// Resets an item to the not-in-catalog look: empty names, no groups and HasInCatalog
        /// false.
        /// </summary>
        private void ClearFaceReportRecordVm(FaceViewerPanelItemVm faceReportRecordVm)
        {
            faceReportRecordVm.FirstName = string.Empty;
            faceReportRecordVm.Patronymic = string.Empty;
            faceReportRecordVm.LastName = string.Empty;
            faceReportRecordVm.HasInCatalog = false;
            faceReportRecordVm.AdditionalInfo = string.Empty;
            faceReportRecordVm.FacePanelAdditionalInfoTypes = PanelAdditionalInfoTypes;
            faceReportRecordVm.GroupsBrush = faceReportRecordVm.GroupsBrush = BrushColorIntConverterHelper.GetBrushFromColor(new List<System.Windows.Media.Color>());
            faceReportRecordVm.GroupsStr = string.Empty;
        }

        /// <summary>
        /// Rebuilds the menu for the current SelectedItem, which must be non-null; only the setter
        /// calls this after its null check. The three database items appear only when
        /// CanUseDatabase is set, while the archive item is always added.
        /// </summary>
        private void CreateContextMenuItems()
        {
            ClearContextMenuItems();

            var isArchiveFrameEnabled = SelectedItem.PhotoFaceItemVm.IsArchiveFrameEnabled;
            // Creating a record or adding a photo is offered only for a face not yet in the
            // catalog whose archive frame is available.
            var canUpdateBaseWithoutArchive = !SelectedItem.HasInCatalog && isArchiveFrameEnabled;

            if (CanUseDatabase)
            {
                _editRecord = ContextMenuItem.CreateContextMenuItem(
                    Strings.FaceRecognitionPlugin.Catalog.EditRecordInDatabase, ContextMenuAction.AddImageFromArchive,
                    SelectedItem.HasInCatalog);

                _editRecord.ActionExecuted += EditFaceDatabase;
                ContextMenuItems.Add(_editRecord);

                _createRecord = ContextMenuItem.CreateContextMenuItem(Strings.FaceRecognitionPlugin.Catalog.CreateRecord,
                    ContextMenuAction.AddImageFromArchive, canUpdateBaseWithoutArchive);

                _createRecord.ActionExecuted += AddToFaceDatabase;
                ContextMenuItems.Add(_createRecord);

                _addPhoto = ContextMenuItem.CreateContextMenuItem(
                    Strings.FaceRecognitionPlugin.Catalog.AddPhotoToRecord, ContextMenuAction.AddImageFromArchive,
                    canUpdateBaseWithoutArchive);

                _addPhoto.ActionExecuted += UpdateRecordInCatalog;
                ContextMenuItems.Add(_addPhoto);
            }

            _openArchive = ContextMenuItem.CreateContextMenuItem(
                Strings.FaceRecognitionPlugin.Catalog.OpenArchive, ContextMenuAction.AddImageFromArchive,
                isArchiveFrameEnabled);
            _openArchive.ActionExecuted += RaiseArchiveOpening;
            ContextMenuItems.Add(_openArchive);
        }

        /// <summary>
        /// Unsubscribing detaches this object's handlers from the menu items, so an item held
        /// elsewhere can no longer run actions against a newer selection.
        /// </summary>
        private void ClearContextMenuItems()
        {
            ContextMenuItems.Clear();

            if (_editRecord != null)
            {
                _editRecord.ActionExecuted -= EditFaceDatabase;
            }

            if (_createRecord != null)
            {
                _createRecord.ActionExecuted -= AddToFaceDatabase;
            }

            if (_addPhoto != null)
            {
                _addPhoto.ActionExecuted -= UpdateRecordInCatalog;
            }

            if (_openArchive != null)
            {
                _openArchive.ActionExecuted -= RaiseArchiveOpening;
            }
        }

        private void RaiseArchiveOpening(ContextMenuAction e)
        {
            ArchiveOpening?.Invoke();
        }

        /// <summary>
        /// Re-checks the archive frame at action time and reports through a message box on the
        /// active window; AddToFaceDatabase reports the same case through ShowError.
        /// </summary>
        private void UpdateRecordInCatalog(ContextMenuAction obj)
        {
            if (SelectedItem == null)
            {
                return;
            }

            if (!SelectedItem.PhotoFaceItemVm.IsArchiveFrameEnabled)
            {
                McMessageBox.ShowInfo(AncestorHelper.FindActiveWindow(), Strings.FaceRecognitionPlugin.Catalog.ErrorAddingNoArchive);
                return;
            }

            _faceContext.DatabasePresenter.UpdateRecord(SelectedItem.PhotoFaceItemVm.Photo, SelectedItem.Event);
        }

        /// <summary>
        /// Converts one archive query result into panel items; non-append mode first empties Items.
        /// Ending without an exception marks the load as successful by clearing the error flags.
        /// </summary>
        private void TryLoadElements(FindSpecialEventsResult result, Dictionary<Guid, FaceRecord> faceCatalogRecords, bool needToAppendNewItems)
        {
            if (!needToAppendNewItems)
            {
                Items.Clear();
            }

            foreach (var archiveEvent in result.Events)
            {   
                var alertEvent = archiveEvent.RawEvent as FaceDetectedNotifyEvent;
                if (alertEvent == null)
                {
                    // Thrown outside the per-item try, so it aborts the whole pass and lands in
                    // the retry loop's general handler.
                    throw new FaceException("Alert event null");
                }

                // A face missing from the catalog leaves faceCatalogRecord null; the item is
                // created with that null record.
                faceCatalogRecords.TryGetValue(alertEvent.FaceId, out var faceCatalogRecord);
                var isFaceFromArchive = archiveEvent.EventCategory == EventCategories.Archive;
                var faceItem = new FaceViewerPanelItemVm(alertEvent, string.Empty, faceCatalogRecord, _channelId, _faceContext,
                    isFaceFromArchive, OneItemHeight) {FacePanelAdditionalInfoTypes = PanelAdditionalInfoTypes};

                // A failure on one item is logged and skipped so the rest of the page still loads.
                try
                {
                    AddFaceRecord(faceItem);
                }
                catch (Exception ex)
                {
                    LogManager.LogException(ex, "Ошибка при визуализации события из архива");
                }
            }

            SetLicenseErrorState(false);
        }

        /// <summary>
        /// Loops until a pass succeeds. After a success the error flag is false and the loop
        /// breaks, so append mode also runs a single successful pass. A license error re-arms the
        /// loop without a pause, other errors retry after TryLoadTimeoutMs, and cancellation stops
        /// the loop.
        /// </summary>
        private async void StartLoadElementsWhileNotSuccessAsync (bool needToLoadAndAppendAdditionalItems = false)
        {
            SyncStarted = true;

            try
            {
                var archiveReader = _faceContext.PluginToolSet.ArchiveEventsReader;

                // Entered on the first load because _isLoadingErrorDetected starts true, and on
                // every explicit append request.
                while (_isLoadingErrorDetected || needToLoadAndAppendAdditionalItems)
                {
                    try
                    {
                        var options = new RawQueryOptions();
                        if (OnlyIdentifiedFaces)
                        {
                            // In identified-only mode the query adds an equality filter on archive
                            // field 1.
                            options.AddComparison(1, ArchiveDbDataComparisonTypes.Equal, true);
                        }

                        var sources = SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { _channelId });
                        var types = SelectedItems<EventCategories>.CreateAll();
                        // Scoped to this channel and EventId, passing the current Items.Count and
                        // MaxArchiveRequestItemsCount so a pass continues after the faces already
                        // shown.
                        var specialEventSearchParams = new SpecialEventsSearchParams(sources, EventId, types, null, null, false,
                            Items.Count, MaxArchiveRequestItemsCount, null, options, true, 
                            null);

                        var result = await Task.Run(() => archiveReader.FindSpecialEventsAsync(specialEventSearchParams));
                        var records = await Task.Run (() => _faceContext.DatabaseCache.GetRecordsAsync());
                        // The catalog is fetched on every pass so each item is built with its
                        // current record.
                        TryLoadElements(result, records, needToLoadAndAppendAdditionalItems);

                        if (!_isLoadingErrorDetected)
                        {
                            break;
                        }

                        await Task.Delay(TryLoadTimeoutMs);

                    }
                    catch (FaceCommandLicenseException ex)
                    {
                        SetLicenseErrorState(true);
                        LogManager.LogInfo($"{ex}\nChannel {_channelId} has license errors. Fail loading database.");
                    }
                    catch (OperationCanceledException e)
                    {
                        LogManager.LogException(e, "Error happends while trying load records");
                        break;
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogException(ex, "Error happends while trying TryLoadElementsAsync");
                        await Task.Delay(TryLoadTimeoutMs);
                    }
                }

                // Cleared after the loop so LoadElements can start a new one.
                SyncStarted = false;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "Error happends while trying LoadElementsAsync");
            }
        }

        /// <summary>
        /// Marks the item as in the catalog and builds its group brush and text. Groups named A and
        /// B give "A, B"; null groups give an empty list of colors and an empty string.
        /// </summary>
        private void SetGroupsForViewItem(FaceRecord record, FaceViewerPanelItemVm faceReportRecordVm)
        {
            faceReportRecordVm.HasInCatalog = true;
            var colors = record.Groups?
                .Select(group => BrushColorIntConverterHelper.GetColorFromInt(group.Color)).ToList()
                ?? new List<System.Windows.Media.Color>();

            faceReportRecordVm.GroupsBrush = BrushColorIntConverterHelper.GetBrushFromColor(colors);

            var groupsStr = string.Empty;
            if (record.Groups == null)
            {
                faceReportRecordVm.GroupsStr = groupsStr;
                return;
            }

            foreach (var groupName in record.Groups)
            {
                if (!string.IsNullOrEmpty(groupsStr))
                {
                    groupsStr += ", ";
                }

                groupsStr += groupName.Name;
            }

            faceReportRecordVm.GroupsStr = groupsStr;
        }

        private void ScrollToBeginning(object sender)
        {
            ScrollToBeginningClicked?.Invoke();
        }

        private void OpenFaceDatabase (object obj)
        {
            _faceContext.DatabasePresenter.ShowFaceDatabase(false);
        }

        /// <summary>
        /// Opens reports at the index of the last non-null selection, which can point to a
        /// different item after Items has changed.
        /// </summary>
        private void OpenReports(object obj = null)
        {
            var reportSettings = new FacePluginReportSettings(_lastSelectedItemIndex);

            _faceContext.PluginToolSet.InteractionController.OpenReports(_faceContext.AnalystId, reportSettings as IPluginReportSettings);
        }

        /// <summary>
        /// Creating a record needs the archive photo, so without an archive frame it only reports
        /// an error through ShowError.
        /// </summary>
        private void AddToFaceDatabase(ContextMenuAction obj)
        {
            if (SelectedItem == null)
            {
                return;
            }

            if (!SelectedItem.PhotoFaceItemVm.IsArchiveFrameEnabled)
            {
                ShowError?.Invoke(Strings.FaceRecognitionPlugin.Catalog.ErrorAddingNoArchive);
                return;
            }
            
            _faceContext.DatabasePresenter.AddNewRecord(SelectedItem.Id, SelectedItem.PhotoFaceItemVm.Photo, SelectedItem.Event);
        }

        private void EditFaceDatabase(ContextMenuAction obj)
        {
            if (SelectedItem == null)
            {
                return;
            }

            _faceContext.DatabasePresenter.SelectRecord(SelectedItem.Id);
        }

        private void OnSettingsEditorShowing (object o)
        {
            SettingsEditorShowing?.Invoke();
        }

        /// <summary>
        /// Despite its name, this does not select an item; it raises ScrollToBeginningClicked for a
        /// non-empty list unless a suppression is pending with 0 to 60 seconds left. After
        /// DisabeTemporallyAutoSelection(30), a face arriving 10 seconds later does not scroll.
        /// </summary>
        private void RaiseItemAutoSelectedIfRequired()
        {
            if (Items.Count < 1)
            {
                return;
            }

            if ((_disableAutoSelectionFinishTime - DateTime.UtcNow).TotalSeconds > 0
                && (_disableAutoSelectionFinishTime - DateTime.UtcNow).TotalSeconds < DisableAutoSelectionMaxSeconds)
            {
                return;
            }
            
            ScrollToBeginningClicked?.Invoke();
        }
    }
}
