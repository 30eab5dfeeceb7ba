/*
 * Opens and manages one face database window per FaceDatabaseDescription, and GetService keeps one
 * presenter per description in a static map. Each public entry point goes through
 * ShowModalInternal, which stores its request in fields. An open window is activated, reset to the
 * record view and reloaded; otherwise a new FaceDatabaseVm, view and styled window are built and
 * wired to events. Load acts on the stored request once records are loaded, and OnClosing detaches
 * handlers and clears the window field so the next request builds a fresh window.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media.Imaging;
using Gardalor;
using FaceRecognition.Client.Common;
using FaceRecognition.Events;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Styles;
using GUISDK.GuiEngine;
using Gardalor.GUI;
using Localization.Strings;
using static Localization.Strings.FaceRecognitionPlugin;

namespace FaceRecognition.Client.FaceDatabase
{
    internal class FaceDatabasePresenter : IFaceDatabasePresenter
    {
        private readonly IPluginClientToolSet _pluginToolSet;
        private readonly Guid _faceAnalystId;
        private readonly FaceDatabaseClientCache _faceDatabaseCache;
        private Guid _recordIdOrDefault;
        private BitmapFrame _faceBitmapOrDefault;
        private bool _isNewRecord;
        private FaceDetectedNotifyEvent _faceEvent;
        private McStyledWindow _mcStyledWindow;
        private FaceDatabaseVm _faceDatabaseVm;
        /// <summary>
        /// Static, so presenters outlive their windows. Because it is keyed by description, a
        /// second GetService call for the same database returns the first presenter, with its
        /// original tool set and analyst id, and ignores the new arguments.
        /// </summary>
        private static readonly ConcurrentDictionary<FaceDatabaseDescription, IFaceDatabasePresenter>
            AnalystByServiceMap = new ConcurrentDictionary<FaceDatabaseDescription, IFaceDatabasePresenter>();

        public event Action FaceDatabaseModified;

        public event Action FaceDatabaseClosed;
        public static IFaceDatabasePresenter GetService(IPluginClientToolSet pluginToolSet,
            Guid faceAnalystId, FaceDatabaseClientCache faceDatabaseCache)
        {
            return AnalystByServiceMap.GetOrAdd(faceDatabaseCache.FaceDatabaseDescription, _ =>
            
                new FaceDatabasePresenter(pluginToolSet, faceAnalystId, faceDatabaseCache));
        }

        private FaceDatabasePresenter(IPluginClientToolSet pluginToolSet, Guid faceAnalystId,
            FaceDatabaseClientCache faceDatabaseCache)
        {
            _pluginToolSet = pluginToolSet;
            _faceAnalystId = faceAnalystId;
            _faceDatabaseCache = faceDatabaseCache;
        }

        public void AddNewRecord(Guid recordId, BitmapFrame faceBitmap, FaceDetectedNotifyEvent faceEvent)
        {
            ShowModalInternal(true, recordId, faceBitmap, faceEvent);
        }

        /// <summary>
        /// Guid.Empty with a bitmap and no new-record flag makes Load add the photo to the
        /// currently selected record.
        /// </summary>
        public void UpdateRecord(BitmapFrame faceBitmap, FaceDetectedNotifyEvent faceEvent)
        {
            ShowModalInternal(false, Guid.Empty, faceBitmap, faceEvent);
        }

        public void ShowFaceDatabase(bool applyUnrecognitionFilter = false)
        {
            ShowModalInternal(false, Guid.Empty, null, null, applyUnrecognitionFilter);
        }

        /// <summary>
        /// Not new and no bitmap, so Load takes the branch that prepares the database for editing
        /// recordId.
        /// </summary>
        public void SelectRecord(Guid recordId)
        {
            ShowModalInternal(false, recordId, null);
        }

        private void ShowModalInternal(bool isNewRecord, Guid recordIdOrDefault, BitmapFrame faceBitmapOrDefault,
            FaceDetectedNotifyEvent faceEvent = null, bool applyUnrecognitionFilter = false)
        {
            // These fields carry the request to Load, which may run later when RecordsLoaded
            // fires, so each call overwrites whatever an earlier call left.
            _recordIdOrDefault = recordIdOrDefault;
            _faceBitmapOrDefault = faceBitmapOrDefault;
            _faceEvent = faceEvent;
            _isNewRecord = isNewRecord;
            
            try
            {
                if (_mcStyledWindow != null)
                {
                    // уже открыто, активируем
                    // при этом переключаем на корневую страницу (в группах и т.д.)
                    _mcStyledWindow?.Activate();
                    // Reuse path: the view model is switched back to record editing with the
                    // selected record read-only, and any group editing is left through the
                    // window's back command before reloading.
                    _faceDatabaseVm.IsInRecordEditingMode = true;
                    _faceDatabaseVm.IsLoadingData = false;
                    _faceDatabaseVm.SelectedRecord?.GotoReadonlyMode();
                    if (_faceDatabaseVm.IsInGroupEditingMode)
                    {
                        _mcStyledWindow.BackCommand.Execute(null);
                    }
                    if (applyUnrecognitionFilter)
                    {
                        _faceDatabaseVm.FiltersVm.IsUnrecognizedFilterApplied = true;
                        _faceDatabaseVm.SelectedRecord = null;
                        _faceDatabaseVm.IsSearchPanelVisible = true;
                        _faceDatabaseVm.IsInRecordEditingMode = false;
                        _faceDatabaseVm.AreFiltersApplied = true;
                    }
                    // Load is called directly because it removes itself from RecordsLoaded after
                    // its first run, so the existing view model will not trigger it again.
                    Load();
                    return;
                }
            }
            catch (Exception ex)
            {
                // An exception on the reuse path is logged, and execution falls through to
                // building a new view model and window.
                LogManager.LogException(ex, "FaceDatabaseWindowCreator->AddNewRecord");
            }

            // Detaches the presenter from the previous view model so that its modifications no
            // longer raise FaceDatabaseModified.
            if (_faceDatabaseVm != null)
            {
                _faceDatabaseVm.FaceDatabaseModified -= RaiseFaceDatabaseModified;
            }
            
            var windowPresenter = new WindowPresenter();
            _faceDatabaseVm = new FaceDatabaseVm(_faceDatabaseCache, _pluginToolSet,
                _faceAnalystId, windowPresenter);

            // Subscribing before Initialize means a RecordsLoaded raised during initialization
            // still reaches Load.
            _faceDatabaseVm.RecordsLoaded += Load;
            _faceDatabaseVm.Initialize();
            if (applyUnrecognitionFilter)
            {
                _faceDatabaseVm.FiltersVm.IsUnrecognizedFilterApplied = true;
                _faceDatabaseVm.SelectedRecord = null;
                _faceDatabaseVm.IsSearchPanelVisible = true;
                _faceDatabaseVm.IsInRecordEditingMode = false;
                _faceDatabaseVm.AreFiltersApplied = true;
            }
            
            var view = new FaceDatabaseView
            {
                DataContext = _faceDatabaseVm
            };

            _faceDatabaseVm.ShowErrorInfo += view.ShowErrorInfo;
            _faceDatabaseVm.FaceDatabaseModified += RaiseFaceDatabaseModified;

            // Example: the light analyst id gives the light title, complete or visitor statistics
            // give the complete title, and any other id leaves the title empty.
            string header = "";
            if (_faceAnalystId == ClientFaceUtils.LightAnalystId)
                header = Catalog.DataBaseLight;
            else if (_faceAnalystId == ClientFaceUtils.CompleteAnalystId ||
                     _faceAnalystId == ClientFaceUtils.VisitorStatisticsId)
                header = Catalog.DataBaseComplete;
            _mcStyledWindow = new McStyledWindow
            {
                MinWidth = 960,
                MinHeight = 610,
                Width = 1024,
                Height = 720,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = view,
                Title = header,
                Owner = GUISDK.Helpers.AncestorHelper.FindActiveWindow()
            };

            _mcStyledWindow.SetValue(WindowStyleDependencyObject.MinimizeEnabledProperty, false);

            view.ActivateGroupsEditor += OnActivateGroupsEditor;
            _faceDatabaseVm.GroupOperationsModeActivated += OnGroupOperationsModeActivated;
            _faceDatabaseVm.GroupOperationsModeDeactivated += OnGroupOperationsModeDeactivated;
            _faceDatabaseVm.GroupExclusionModeActivated += OnGroupExclusionModeActivated;
            _faceDatabaseVm.GroupInclusionModeActivated += OnGroupInclusionModeActivated;
            _faceDatabaseVm.FaceDatabaseUpdated += OnFaceDatabaseUpdated;
            _mcStyledWindow.Closing += OnClosing;
            // A close request from the view model closes the window, and that runs OnClosing for
            // the cleanup.
            _faceDatabaseVm.FaceDatabaseClosed += _mcStyledWindow.Close;
            
            // The window's back button is routed to the view, which steps back one level of group
            // editing per press.
            _mcStyledWindow.Back += view.CloseGroupsEditorAsync;
			
            _mcStyledWindow.Show();
        }

        /// <summary>
        /// Closing first runs OnClosing, which clears _mcStyledWindow. A new window is then built
        /// for the selected database, even if FaceContext resolves to this same presenter.
        /// </summary>
        private void OnFaceDatabaseUpdated()
        {
            _mcStyledWindow.Close();
            var faceContext = FaceContext.Create(_faceDatabaseVm.SelectedFaceDatabase, _pluginToolSet);
            faceContext.DatabasePresenter.ShowFaceDatabase();
        }

        private void OnActivateGroupsEditor()
        {
            _mcStyledWindow.ShowBackButtonWithSecondHeader(Catalog.GroupsEditing);
        }

        private void OnGroupOperationsModeActivated()
        {
            _mcStyledWindow.ShowBackButtonWithSecondHeader(Catalog.GroupOperations);
        }

        private void OnGroupOperationsModeDeactivated()
        {
            _mcStyledWindow.HideBackButton();
        }

        private void OnGroupInclusionModeActivated()
        {
            _mcStyledWindow.ShowBackButtonWithSecondHeader(Catalog.AddInGroups);
        }

        private void OnGroupExclusionModeActivated()
        {
            _mcStyledWindow.ShowBackButtonWithSecondHeader(Catalog.RemoveFromGroups);
        }

        private void RaiseFaceDatabaseModified()
        {
            FaceDatabaseModified?.Invoke();
        }

        /// <summary>
        /// Chooses the action from the stored request. A new record opens the editor with the id,
        /// bitmap and event. No bitmap prepares editing of the stored id, which is Guid.Empty for a
        /// plain ShowFaceDatabase. A bitmap without the new-record flag adds the photo to the
        /// selected record. Load then unsubscribes itself so later RecordsLoaded events do not
        /// repeat the request.
        /// </summary>
        private void Load()
        {
            if (_isNewRecord)
            {
                    _faceDatabaseVm.OpenRecordEditorWithNewRecordAsync(_recordIdOrDefault, _faceBitmapOrDefault,
                        _faceEvent);
            }
            else if (_faceBitmapOrDefault==null)
            {
                _faceDatabaseVm.PrepareDatabaseToEditingRecord(_recordIdOrDefault);
            }
            else
            {
                _faceDatabaseVm.PreparePhotoForAddingForSelectedRecord(_faceBitmapOrDefault, _faceEvent);
            }

            _faceDatabaseVm.RecordsLoaded -= Load;
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            var content = _mcStyledWindow.Content as FaceDatabaseView;
            if (content != null)
            {
                _mcStyledWindow.Back -= content.CloseGroupsEditorAsync;
                _faceDatabaseVm.ShowErrorInfo -= content.ShowErrorInfo;
            }
            _mcStyledWindow.Closing -= OnClosing;
            _faceDatabaseVm.FaceDatabaseClosed -= _mcStyledWindow.Close;
            _faceDatabaseVm.FaceDatabaseUpdated -= OnFaceDatabaseUpdated;
            _faceDatabaseVm.RecordsLoaded -= Load;

            _faceDatabaseVm.FaceDatabaseModified -= RaiseFaceDatabaseModified;
            _faceDatabaseVm.GroupOperationsModeActivated -= OnGroupOperationsModeActivated;
            _faceDatabaseVm.GroupOperationsModeDeactivated -= OnGroupOperationsModeDeactivated;
            
            // Owner is read before the field is cleared; a window with no owner skips activation.
            _mcStyledWindow.Owner?.Activate();
            // Clearing the field makes the next ShowModalInternal call build a new window instead
            // of activating this one.
            _mcStyledWindow = null;            
            FaceDatabaseClosed?.Invoke();
            // в том числе во избежании дедлока из-за async void
            e.Cancel = false;

            // The cache stays referenced by this presenter after the window closes, so the view
            // model's loading handler is removed from it here.
            _faceDatabaseCache.IsCacheLoadingChanged -= _faceDatabaseVm.NotifyCacheLoadingChangedAsync;
        }
    }
}
