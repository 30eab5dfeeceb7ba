/*
 * Opens, and keeps at most one open window per presenter, the car-plate database window for one
 * database description, and forwards its events to outside listeners. GetService returns one
 * shared presenter per description. The three public entry points all go through
 * ShowModalInternal. The first call builds a view-model, a view and a styled window, then wires
 * their events. Later calls only reactivate that window until its Closed handler clears the state.
 * The view-model drives the rest through events: edits raise CarDatabaseModified, a database
 * switch reopens through another context's presenter, and a close request closes the window.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows;
using Gardalor;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using Gardalor.GUI;
using static Localization.Strings.AutoVPRSPlugin;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;

namespace PlateRecognition.Client.CarDatabase
{
    internal class CarDatabasePresenter : ICarDatabasePresenter
    {
        /// <summary>
        /// Raised whenever the view-model reports a change, relayed through
        /// RaiseCarDatabaseModified.
        /// </summary>
        public event Action CarDatabaseModified;
        /// <summary>
        /// Raised from WndOnClosed after the window state has been cleared.
        /// </summary>
        public event Action CarDatabaseClosed;

        private readonly IPluginClientToolSet _pluginToolSet;
        private readonly Guid _carAnalystId;
        /// <summary>
        /// Static map shared by every presenter, so the same database description always yields the
        /// presenter created first, along with the tool set and cache it was created with.
        /// </summary>
        private static readonly ConcurrentDictionary<PlateDatabaseDescription, ICarDatabasePresenter> AnalystByServiceMap = new ConcurrentDictionary<PlateDatabaseDescription, ICarDatabasePresenter>();
        private readonly PlateDatabaseClientCache _databaseCache;

        private CarDatabasePresenter(IPluginClientToolSet pluginToolSet, PlateDatabaseClientCache databaseCache)
        {
            _pluginToolSet = pluginToolSet;
            _databaseCache = databaseCache;
        }

        /// <summary>
        /// GetOrAdd keeps a single stored value per description, so arguments passed on later calls
        /// for an already known description are ignored.
        /// </summary>
        public static ICarDatabasePresenter GetService(IPluginClientToolSet pluginToolSet, PlateDatabaseClientCache databaseCache)
        {
            return AnalystByServiceMap.GetOrAdd(databaseCache.PlateDatabaseDescription,
                                                _ => new CarDatabasePresenter(pluginToolSet, databaseCache));
        }

        private McStyledWindow _activeOrDefault;
        private CarDatabaseVm _carDatabaseVm;
        private CarDatabaseView _carDatabaseView;

        public void AddNewRecord(string plateNumber)
        {
            ShowModalInternal(plateNumber, true, true);
        }

        public void UpdateRecord(string plateNumber)
        {
            ShowModalInternal(plateNumber, false, true);
        }

        /// <summary>
        /// needSelect is false here, so the empty plate number is never used.
        /// </summary>
        public void ShowDatabase()
        {
            ShowModalInternal(string.Empty, false);
        }

        /// <summary>
        /// With a window open, it only activates that window and refreshes it. Otherwise it builds
        /// the view-model and view, optionally selects a plate, and creates, wires and shows the
        /// window.
        /// </summary>
        private void ShowModalInternal(string plateNumber, bool isNewRecord, bool needSelect = false)
        {
            if (_activeOrDefault != null)
            {
                // In this branch a non-new record is not selected. The records are only reloaded,
                // and the plate number matters only for a new record.
                ShowModalInternalIfItExist(isNewRecord, plateNumber);
                return;
            }

            UnSubscribe();

            _carDatabaseVm = new CarDatabaseVm(_pluginToolSet, _databaseCache);
            // Reloading runs in the background without being awaited, so the window can appear
            // before the records arrive. Failures are only logged.
            Task.Run(async () =>
                    {
                        try
                        {
                            await _carDatabaseVm.ReloadRecordsAsync();
                        }
                        catch (Exception ex)
                        {
                            PlateRecognitionCommon.Logger.LogException(ex, "Failed to reload record");
                        }
                    });

            // The view must exist before SubScribe, which hooks the view's ShowInfo and
            // ActivateGroupsEditor.
            _carDatabaseView = new CarDatabaseView {DataContext = _carDatabaseVm};
          
            if (needSelect)
            {
                SelectRecord(isNewRecord, plateNumber);
            }

            // The window has to exist before SubScribe, because SubScribe binds the view-model's
            // close request to this window's Close.
            _activeOrDefault = CreateNewActiveWindow();
            SubScribe();
            _activeOrDefault.Show();
        }

        /// <summary>
        /// New records open the editor in the background with logged failures. Existing ones are
        /// prepared synchronously before the window is shown.
        /// </summary>
        private void SelectRecord(bool isNewRecord, string plateNumber)
        {
            if (isNewRecord)
            {
                Task.Run(async () =>
                        {
                            try
                            {
                                await _carDatabaseVm.OpenRecordEditorWithNewRecordAsync(plateNumber);
                            }
                            catch (Exception ex)
                            {
                                PlateRecognitionCommon.Logger.LogException(ex, "Failed to reload record");
                            }
                        });
                return;
            }

            _carDatabaseVm.PrepareDatabaseToEditingRecord(plateNumber);
        }

        private void SubScribe()
        {
            _carDatabaseVm.ShowInfo += _carDatabaseView.ShowInfo;
            _carDatabaseVm.CarDatabaseModified += RaiseCarDatabaseModified;
            _carDatabaseView.ActivateGroupsEditor += OnActivateGroupsEditor;
            _carDatabaseVm.CarDatabaseClosed += _activeOrDefault.Close;
            _carDatabaseVm.CarDatabaseUpdated += OnCarDatabaseUpdated;
        }

        /// <summary>
        /// Closing comes before ShowDatabase. If the new context resolves to this same presenter,
        /// and Closed has already cleared _activeOrDefault, a fresh window is built instead of the
        /// old one being reactivated.
        /// </summary>
        private void OnCarDatabaseUpdated()
        {
            ICarContext carContext = CarContext.Create(_carDatabaseVm.SelectedCarDatabase, _pluginToolSet);
            _activeOrDefault.Close();
            carContext.DatabasePresenter.ShowDatabase();
        }

        private McStyledWindow CreateNewActiveWindow()
        {
            {
                // The owner is whatever window AncestorHelper reports as active at creation time.
                var activeWindow = new McStyledWindow
                                   {
                                       MinWidth = 800,
                                       MinHeight = 600,
                                       Width = 1024,
                                       Height = 700,
                                       Content = _carDatabaseView,
                                       Title = CarCatalog.CatalogHeader,
                                       Owner = AncestorHelper.FindActiveWindow(),
                                   };
                activeWindow.SetValue(GUISDK.Styles.WindowStyleDependencyObject.MinimizeEnabledProperty, false);
                // Closed and Back are hooked here rather than in SubScribe, so each new window
                // carries its own handlers.
                activeWindow.Closed += WndOnClosed;
                activeWindow.Back += OnActiveWindowBack;
                return activeWindow;
            }
        }

        private void ShowModalInternalIfItExist(bool isNewRecord, string plateNumber)
        {
            try
            {
                // Runs the selected path in the background, and neither the editor nor the reload
                // is awaited by the caller.
                _activeOrDefault?.Activate();
                Task.Run(async () =>
                        {
                            if (isNewRecord)
                            {
                                await _carDatabaseVm?.OpenRecordEditorWithNewRecordAsync(plateNumber);
                            }
                            else
                            {
                                await _carDatabaseVm?.ReloadRecordsAsync();
                            }
                        });
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "CarDatabaseWindowCreator->ShowModal");
            }
        }

        private void OnActiveWindowBack()
        {
            _carDatabaseView.CloseGroupsEditor();
        }

        private void RaiseCarDatabaseModified()
        {
            CarDatabaseModified?.Invoke();
        }

        /// <summary>
        /// Refreshes the groups first so the editor shows current data, then shows the back button
        /// that OnActiveWindowBack answers.
        /// </summary>
        private void OnActivateGroupsEditor()
        {
            _carDatabaseVm.RefreshGroups();
            _activeOrDefault.ShowBackButtonWithSecondHeader(CarCatalog.GroupsEditing);
        }

        private void UnSubscribe()
        {
            if (_carDatabaseVm == null || _carDatabaseView == null)
            {
                return;
            }
            _carDatabaseVm.ShowInfo -= _carDatabaseView.ShowInfo;
            _carDatabaseVm.CarDatabaseModified -= RaiseCarDatabaseModified;
            _carDatabaseView.ActivateGroupsEditor -= OnActivateGroupsEditor;
            _carDatabaseVm.CarDatabaseClosed -= _activeOrDefault.Close;
            _activeOrDefault.Closed -= WndOnClosed;
            _activeOrDefault.Back -= OnActiveWindowBack;
            _carDatabaseVm.CarDatabaseUpdated -= OnCarDatabaseUpdated;
        }

        private void WndOnClosed(object sender, EventArgs eventArgs)
        {
			// The as-cast yields null for content that is not ICloseableContent, and a using on
			// null disposes nothing. Otherwise the content is disposed when the window closes.
			using ((((McStyledWindow) sender).Content as ICloseableContent)) { }
            // Clearing these lets the next ShowModalInternal call build a new window. The view
            // reference is kept until it is replaced.
            _activeOrDefault = null;
            _carDatabaseVm = null;
            CarDatabaseClosed?.Invoke();
        }
    }
}
