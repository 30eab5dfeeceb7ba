/*
 * Drives the face report list. It starts searches through a new FaceReportArchiveProvider, tracks
 * the selected record, and turns that selection into context-menu actions and full-screen archive
 * playback. StartSearch wires the provider's events back into this class and hands the provider to
 * listeners through StartSearchEvent, while SearchFinished, SearchOngoing and ProgressChanged
 * carry list status outward. Setting SelectedFaceIsIdentified or SelectedFaceItemLoaded rebuilds
 * ContextMenuItems. Catalog actions open the face database presenter and subscribe once to its
 * close event, which reruns the last search with the stored options.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Forensic.API;
using Gardalor.GUI;
using Gardalor.GUI.ImageProcessing;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.Visualizing;
using FaceRecognition.Common;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using GUISDK.MySqlVsQdb;
using GUISDK.OverlayAdorners;
using GUISDK.Properties;
using GUISDK.Reports;
using Localization.Strings;
using MyExtensions = GUISDK.MyExtensions;

namespace FaceRecognition.Client.Report
{
    // The strings' class, not 031's plug-in class of the same name in the global namespace.
    using FaceRecognitionPlugin = Localization.Strings.FaceRecognitionPlugin;

    internal sealed class FaceReportPresentationVm : BaseViewModel
    {
        private readonly IFaceContext _faceContext;
        private readonly IFullScreenController _fullScreenController;
        private readonly FacePluginReport _facePluginReport;
        /// <summary>
        /// One viewer control is created per view model and reused for every full-screen showing;
        /// only its DataContext is replaced.
        /// </summary>
        private ArchiveVideoViewerWithFaceDossier _archiveVideoViewerWithFaceDossier;
        private ArchiveVideoViewerWithDossierVm _archiveVideoViewerWithDossierVm;
        /// <summary>
        /// Options of the most recent StartSearch, kept so the search can be repeated when the face
        /// database window closes.
        /// </summary>
        private FaceReportSearchOptions _lastQueryOptions;
        /// <summary>
        /// Item shown in the previous full-screen showing, compared with the new selection to
        /// choose between switching channel and seeking within it.
        /// </summary>
        private FaceReportRecordVm _lastFullScreenItemVm;
        private IPluginClientToolSet _pluginToolSet;

        /// <summary>
        /// Feature flags are copied from the report once, here, so later changes on the report
        /// object do not reach the bindings; temperature availability comes from the face context
        /// instead.
        /// </summary>
        public FaceReportPresentationVm(FacePluginReport facePluginReport, IFaceContext faceContext, IFullScreenController fullScreenController, IPluginClientToolSet pluginToolSet)
        {
            _facePluginReport = facePluginReport;
            _archiveVideoViewerWithFaceDossier = new ArchiveVideoViewerWithFaceDossier();
            ContextMenuItems = new ObservableCollection<ContextMenuItem>();
            _faceContext = faceContext;
            _fullScreenController = fullScreenController;
            _pluginToolSet = pluginToolSet;
            IsFaceRecognitionAvailable = _facePluginReport.IsFaceRecognitionAvailable;
            IsAccuracyAvailable = _facePluginReport.IsAccuracyAvailable;
            IsGenderAvailable = _facePluginReport.IsGenderAvailable;
            IsAgeAvailable = _facePluginReport.IsAgeAvailable;
            IsEmotionAvailable = _facePluginReport.IsEmotionAvailable;
            IsTemperatureAvailable = _faceContext.IsTemperatureDetectionEnabled();
        }

        public event Action SearchFinished;
        public event Action SearchOngoing;
        public event Action<double> ProgressChanged;
        public event SetFaceForArchiveSearchHandler SetFaceForArchiveSearchComplete;
        public event Action<IScrollableListViewArchiveProvider> StartSearchEvent;
        public event Action StopSearch;
        public event Action ContextMenuClosing;
        public FaceReportRecordVm SelectedItem { get => NotifyPropertyGet(() => SelectedItem); set => NotifyPropertySet(() => SelectedItem, value); }
        public bool IsFaceRecognitionAvailable { get => NotifyPropertyGet(() => IsFaceRecognitionAvailable); set => NotifyPropertySet(() => IsFaceRecognitionAvailable, value); }
        public bool IsAccuracyAvailable { get => NotifyPropertyGet(() => IsAccuracyAvailable); set => NotifyPropertySet(() => IsAccuracyAvailable, value); }
        public bool IsTemperatureAvailable { get => NotifyPropertyGet(() => IsTemperatureAvailable); set => NotifyPropertySet(() => IsTemperatureAvailable, value); }
        public bool IsGenderAvailable { get => NotifyPropertyGet(() => IsGenderAvailable); set => NotifyPropertySet(() => IsGenderAvailable, value); }
        public bool IsAgeAvailable { get => NotifyPropertyGet(() => IsAgeAvailable); set => NotifyPropertySet(() => IsAgeAvailable, value); }
        public bool IsEmotionAvailable { get => NotifyPropertyGet(() => IsEmotionAvailable); set => NotifyPropertySet(() => IsEmotionAvailable, value); }

        public bool IsLicenseError { get => NotifyPropertyGet(() => IsLicenseError); set => NotifyPropertySet(() => IsLicenseError, value); }

        /// <summary>
        /// Null means nothing is selected, false means the face has no catalog record, and true
        /// means it has one; each set rebuilds the context menu.
        /// </summary>
        public bool? SelectedFaceIsIdentified
        {
            get => NotifyPropertyGet(() => SelectedFaceIsIdentified);
            set
            {
                NotifyPropertySet(() => SelectedFaceIsIdentified, value);
                CreateContextMenuItems();
            }
        }

        public bool? SelectedItemNotNull { get => NotifyPropertyGet(() => SelectedItemNotNull); set => NotifyPropertySet(() => SelectedItemNotNull, value); }

        /// <summary>
        /// Becomes true when the selected item's face image has loaded, either already at selection
        /// time or later through ViewItemOnFaceItemLoaded; each set rebuilds the context menu.
        /// </summary>
        public bool SelectedFaceItemLoaded
        {
            get => NotifyPropertyGet(() => SelectedFaceItemLoaded);
            set
            {
                NotifyPropertySet(() => SelectedFaceItemLoaded, value);
                CreateContextMenuItems();
            }
        }


        /// <summary>
        /// A new command is built on each read; its parameter is ignored and the selected item is
        /// used.
        /// </summary>
        public ICommand SetFaceForArchiveCommand => new RelayCommand(SetFaceForArchiveSearch);
        public ObservableCollection<ContextMenuItem> ContextMenuItems { get; }
        public Visual MsgBoxParent { get; set; }
        /// <summary>
        /// Raised when the list reports the end of its request; listeners select a list item and
        /// mark the report as completed.
        /// </summary>
        public void EndingRequest() => SearchFinished?.Invoke();
        /// <summary>
        /// A null options object leaves the current search running. Otherwise the options are
        /// stored for repeats after database edits, and the running search is stopped before the
        /// new provider exists.
        /// </summary>
        public void StartSearch(FaceReportSearchOptions queryOptions, IReportBuildingContext reportContext = null)
        {
            if (queryOptions == null)
                return;
            _lastQueryOptions = queryOptions;

            // Invoke is synchronous, so the list has stopped its previous search before a new
            // provider is handed to it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                StopSearch?.Invoke();
            });
            var faceReportArchiveProvider = new FaceReportArchiveProvider(_faceContext, _pluginToolSet, _facePluginReport.NeedUseOneDatabaseCache);
            // The provider's user actions (full screen, archive search, catalog add and update)
            // are routed to the same handlers as the context menu.
            faceReportArchiveProvider.LicenseErrorDetected += () => { IsLicenseError = true; };
            faceReportArchiveProvider.FullScreenShown += ShowPreviewFullScreen;
            faceReportArchiveProvider.FaceForArchiveChosen += SetFaceForArchiveSearch;
            faceReportArchiveProvider.AddingToFaceDataBase += AddToCatalog;
            faceReportArchiveProvider.AddingFaceToRecord += UpdateRecordInCatalog;
            faceReportArchiveProvider.RequestOngoing += SearchOngoing;
            faceReportArchiveProvider.ProgressChanged += ProgressChanged;
            // The report's availability flags travel with the options so the provider can limit
            // what it queries and offers.
            faceReportArchiveProvider.SetParams(queryOptions, reportContext,
                                                _facePluginReport.IsArchiveSearchAvailable,
                                                _facePluginReport.IsFaceRecognitionAvailable);

            Application.Current.Dispatcher.Invoke(() =>
            {
                StartSearchEvent?.Invoke(faceReportArchiveProvider);
            });
        }

        public void SelectionChanged(IScrollableListViewItem item)
        {
            if (item is FaceReportRecordVm viewItem)
            {
                SelectedFaceIsIdentified = viewItem.HasInCatalog;
                SelectedItemNotNull = true;
                if (SelectedItem != null)
                    SelectedItem.PhotoFaceItemVm.FaceImageLoaded -= ViewItemOnFaceItemLoaded;
                SelectedItem = viewItem;
                SelectedFaceItemLoaded = SelectedItem.PhotoFaceItemVm.IsFaceImageLoaded;
                SelectedItem.PhotoFaceItemVm.FaceImageLoaded += ViewItemOnFaceItemLoaded;
                // Removed before subscribing, so reselecting the same item keeps a single handler.
                viewItem.SettingFaceForArchive -= SetFaceForArchiveSearch;
                viewItem.SettingFaceForArchive += SetFaceForArchiveSearch;
                viewItem.IsArchiveSearchAvailable = _facePluginReport.IsArchiveSearchAvailable;
            }
            else
            {
                if (SelectedItem != null)
                    SelectedItem.PhotoFaceItemVm.FaceImageLoaded -= ViewItemOnFaceItemLoaded;
                SelectedItem = null;
                SelectedFaceIsIdentified = null;
                SelectedItemNotNull = false;
            }
        }

        private void SetFaceForArchiveSearch(object o)
        {
            SetFaceForArchiveSearch(SelectedItem);
        }

        /// <summary>
        /// A null argument falls back to the selected item, and with neither there is nothing to
        /// send. Otherwise the face photo and its detection event go to the report, which passes
        /// them on to the settings control.
        /// </summary>
        private void SetFaceForArchiveSearch(FaceReportRecordVm faceReportRecordVm)
        {
            FaceReportRecordVm viewItem = faceReportRecordVm ?? SelectedItem;
            if (viewItem == null)
                return;

            SetFaceForArchiveSearchComplete?.Invoke(viewItem.PhotoFaceItemVm.Photo, viewItem.Event);
        }

        /// <summary>
        /// One-shot handler: after refreshing the list it unsubscribes, so the list is refreshed
        /// only after database windows opened from this report.
        /// </summary>
        private void OnFaceDatabaseClosed()
        {
            StartSearch(_lastQueryOptions);
            _faceContext.DatabasePresenter.FaceDatabaseClosed -= OnFaceDatabaseClosed;
        }

        /// <summary>
        /// Discards and recreates every menu item on each call. Example: an unidentified, loaded
        /// face with database use and archive search allowed gives six items. Edit is disabled,
        /// create and add-photo are enabled, and use-for-search, open-archive and export are
        /// enabled.
        /// </summary>
        private void CreateContextMenuItems()
        {
            ContextMenuItems.Clear();
            bool editRecordEnabled, addRecordEnabled;
            // Inside this branch HasValue is true, so editing is enabled and adding a new record
            // or photo is disabled for faces already in the catalog.
            if (SelectedFaceIsIdentified == true)
            {
                editRecordEnabled = SelectedFaceIsIdentified.HasValue;
                addRecordEnabled = false;
            }
            else
            {
                editRecordEnabled = false;
                // For unknown faces, adding needs the face image to be loaded first.
                addRecordEnabled = SelectedFaceItemLoaded;
            }

            // Catalog items appear only when the tool set allows database use; the other items do
            // not depend on it.
            if (_faceContext.PluginToolSet.CanUseDatabase)
            {
                var editRecordMenuItem = ContextMenuItem.CreateContextMenuItem(FaceRecognitionPlugin.Catalog.EditRecordInDatabase, ContextMenuAction.NotDefined, editRecordEnabled);
                editRecordMenuItem.ActionExecuted += OnEditRecordContextMenuActionExecuted;
                ContextMenuItems.Add(editRecordMenuItem);
                var createRecordMenuItem = ContextMenuItem.CreateContextMenuItem(FaceRecognitionPlugin.Catalog.CreateRecord,
                    ContextMenuAction.NotDefined, addRecordEnabled);
                createRecordMenuItem.ActionExecuted += OnCreateRecordContextMenuActionExecuted;
                ContextMenuItems.Add(createRecordMenuItem);
                var addPhotoToRecordMenuItem = ContextMenuItem.CreateContextMenuItem(FaceRecognitionPlugin.Catalog.AddPhotoToRecord,
                    ContextMenuAction.NotDefined, addRecordEnabled);
                addPhotoToRecordMenuItem.ActionExecuted += OnAddPhotoContextMenuActionExecuted;
                ContextMenuItems.Add(addPhotoToRecordMenuItem);
            }

            if (_facePluginReport.IsArchiveSearchAvailable)
            {
                var searchMenuItem = ContextMenuItem.CreateContextMenuItem(FaceRecognitionPlugin.Catalog.UseForSearch,
                    ContextMenuAction.NotDefined, SelectedFaceItemLoaded);
                searchMenuItem.ActionExecuted += OnUseForSearchContextMenuActionExecuted;
                ContextMenuItems.Add(searchMenuItem);
            }
            // Open-archive and export are always present and become enabled only once the selected
            // face image has loaded.
            var openArchiveMenuItem = ContextMenuItem.CreateContextMenuItem(FaceRecognitionPlugin.Catalog.OpenArchive,
                ContextMenuAction.NotDefined, SelectedFaceItemLoaded);
            openArchiveMenuItem.ActionExecuted += OnOpenArchiveContextMenuActionExecuted;
            ContextMenuItems.Add(openArchiveMenuItem);
            var exportPhotoMenuItem = ContextMenuItem.CreateContextMenuItem(FaceRecognitionPlugin.Catalog.ExportPhoto,
                ContextMenuAction.NotDefined, SelectedFaceItemLoaded);
            exportPhotoMenuItem.ActionExecuted += OnExportPhotoContextMenuActionExecuted;
            ContextMenuItems.Add(exportPhotoMenuItem);
        }

        private void OnOpenArchiveContextMenuActionExecuted(ContextMenuAction obj)
        {
            ContextMenuClosing?.Invoke();
            ShowPreviewFullScreen();
        }

        private void OnUseForSearchContextMenuActionExecuted(ContextMenuAction obj)
        {
            ContextMenuClosing?.Invoke();
            SetFaceForArchiveSearch(SelectedItem);
        }

        private void OnCreateRecordContextMenuActionExecuted(ContextMenuAction obj)
        {
            AddToCatalog();
        }

        private void OnAddPhotoContextMenuActionExecuted(ContextMenuAction obj)
        {
            UpdateRecordInCatalog();
        }

        private void OnEditRecordContextMenuActionExecuted(ContextMenuAction obj)
        {
            if (SelectedItem == null)
                return;
            // Subscribing before opening the record makes the list refresh when the database
            // window closes.
            ReSubscribeOnDatabaseCloseEvent();

            _faceContext.DatabasePresenter.SelectRecord(SelectedItem.Id);
        }

        /// <summary>
        /// Builds the file name from the catalog name (last, first, patronymic) or the generic face
        /// label. The local date and time follow it, with slashes turned into dots and colons into
        /// dashes, so a time of 14:05 becomes 14-05. Export errors are logged rather than rethrown,
        /// because an exception leaving an async void method would not reach any caller.
        /// </summary>
        private async void OnExportPhotoContextMenuActionExecuted(ContextMenuAction obj)
        {
            var name = SelectedItem.HasInCatalog ?
                String.Format("{0} {1} {2} ", SelectedItem.LastName, SelectedItem.FirstName, SelectedItem.Patronymic) :
                FaceRecognitionPlugin.Catalog.Face;
            var data = SelectedItem.DateTimeLocal.ToShortDateString();
            if (data.Contains("/"))
                data = data.Replace('/', '.');
            var time = SelectedItem.DateTimeLocal.ToShortTimeString();
            if (time.Contains(":"))
                time = time.Replace(':', '-');
            
            name += String.Format(" {0} {1}", data, time);
            try
            {
                await FacePhotoExporter.ExportPhotoAsync(SelectedItem.PhotoFaceItemVm.Photo, name);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "Couldn't export photo from face report");
            }
        }

        /// <summary>
        /// The argument arrives as an object from the provider event and falls back to the selected
        /// item when it is not a record view model.
        /// </summary>
        private void UpdateRecordInCatalog(object o = null)
        {
            var viewItem = o as FaceReportRecordVm ?? SelectedItem;
            if (viewItem == null)
                return;
            // A photo can be added only when its archive frame is available; otherwise the user
            // sees an info message and the database is not opened.
            if (!viewItem.PhotoFaceItemVm.IsArchiveFrameEnabled)
            {
                McMessageBox.ShowInfo(MsgBoxParent, FaceRecognitionPlugin.Catalog.ErrorAddingNoArchive);
                return;
            }
            ReSubscribeOnDatabaseCloseEvent();
            _faceContext.DatabasePresenter.UpdateRecord(viewItem.PhotoFaceItemVm.Photo, viewItem.Event);
        }

        /// <summary>
        /// Does nothing when the selected item has no archive frame. Each showing gets a new
        /// dossier view model, and the hidden handler is attached per showing and removed when the
        /// viewer hides, so it never runs twice.
        /// </summary>
        private void ShowPreviewFullScreen()
        {
            if (!SelectedItem.PhotoFaceItemVm.IsArchiveFrameEnabled)
                return;
            _archiveVideoViewerWithDossierVm = new ArchiveVideoViewerWithDossierVm(SelectedItem);
            _archiveVideoViewerWithFaceDossier.DataContext = _archiveVideoViewerWithDossierVm;
            _archiveVideoViewerWithFaceDossier.ShowDossier();
            _fullScreenController.Present(_archiveVideoViewerWithFaceDossier);
            _archiveVideoViewerWithFaceDossier.Visibility = Visibility.Visible;
            _fullScreenController.PresentedElementHidden += FullScreenControllerOnHidden;
            // The first showing or a different channel needs a channel switch at the item's time;
            // the same channel only needs a seek to the nearest frame.
            bool newChannel = _lastFullScreenItemVm == null || _lastFullScreenItemVm.ChannelId != SelectedItem.ChannelId;
            var player = _archiveVideoViewerWithFaceDossier.Viewer;
            if (newChannel)
                player.SwitchToChannel(SelectedItem.ChannelId, SelectedItem.DateTime);
            else
                player.MoveToNearestVideoFrame(SelectedItem.DateTime);
            player.ShowSelectedElements(true);
            // Same channel and same timestamp as the previous showing means the frame is already
            // on screen, so the event is drawn at once; otherwise drawing waits for the frame to
            // arrive.
            if (_lastFullScreenItemVm != null &&
                _lastFullScreenItemVm.ChannelId == SelectedItem.ChannelId &&
                _lastFullScreenItemVm.DateTime == SelectedItem.DateTime)
                player.VisualizeEventImmediate(SelectedItem.Event);
            else
                player.VisualizeEventAfterFrameCame(SelectedItem.Event);
            _lastFullScreenItemVm = SelectedItem;
        }

        private void FullScreenControllerOnHidden()
        {
            _archiveVideoViewerWithFaceDossier.Visibility = Visibility.Collapsed;
            _fullScreenController.PresentedElementHidden -= FullScreenControllerOnHidden;
        }

        /// <summary>
        /// Uses the given record or the selected one and needs an archive frame, then opens the
        /// database presenter to create a record from the face's id, photo and event.
        /// </summary>
        private void AddToCatalog(FaceReportRecordVm faceReportRecordVm = null)
        {
            var viewItem = faceReportRecordVm ?? SelectedItem;
            if (viewItem == null)
                return;
            if (!viewItem.PhotoFaceItemVm.IsArchiveFrameEnabled)
            {
                McMessageBox.ShowInfo(MsgBoxParent, FaceRecognitionPlugin.Catalog.ErrorAddingNoArchive);
                return;
            }
            ReSubscribeOnDatabaseCloseEvent();
            _faceContext.DatabasePresenter.AddNewRecord(viewItem.Id, viewItem.PhotoFaceItemVm.Photo, viewItem.Event);
        }

        /// <summary>
        /// Removing before adding keeps at most one OnFaceDatabaseClosed handler, however many
        /// catalog actions run before the window closes.
        /// </summary>
        private void ReSubscribeOnDatabaseCloseEvent()
        {
            _faceContext.DatabasePresenter.FaceDatabaseClosed -= OnFaceDatabaseClosed;
            _faceContext.DatabasePresenter.FaceDatabaseClosed += OnFaceDatabaseClosed;
        }
        
        private void ViewItemOnFaceItemLoaded()
        {
            SelectedFaceItemLoaded = true;
        }
    }
}
