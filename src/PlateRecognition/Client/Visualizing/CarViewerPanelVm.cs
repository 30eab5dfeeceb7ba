/*
 * Keeps a newest-first list of recognized-plate items for one channel, filled from the event
 * archive and from items passed to AddSlot, and exposes the flags, error texts and commands its
 * view binds to. LoadElements starts a background loop that reads the car catalog and the latest
 * plate events, then rebuilds or extends the list, and it retries while a license or loading error
 * persists. AddSlot places each item by time and drops duplicates, or drops repeats of one plate
 * within five minutes when grouping is on. UpdateItems then trims the list to MaxItemsCount or
 * asks for more items. Car database changes rewrite the catalog fields of the items on show, and
 * auto-selection of the newest item can be paused for a short while.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using GUISDK.Helpers;
using static Localization.Strings.AutoVPRSPlugin;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Report;
using PlateRecognition.Client.Visualizing.Parking;
using PlateRecognition.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Visualizator = Localization.Strings.AutoVPRSPlugin.Visualizator;

namespace PlateRecognition.Client.Visualizing
{
    internal class CarViewerPanelVm : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Passed to the archive search as its item limit, so one load brings at most this many
        /// plate events.
        /// </summary>
        private const int MaxArchiveRequestItemsCount = 20;
        /// <summary>
        /// Upper bound of a pause window that RaiseItemAutoSelectedIfNeed honours. A pause ending
        /// further ahead than this is ignored and selection fires anyway.
        /// </summary>
        private const int DisableAutoSelectionMaxSeconds = 60; //1 min
        /// <summary>
        /// Wait between load attempts after a failed pass or a general exception.
        /// </summary>
        private const int TryLoadTimeoutMs = 2000;

        private readonly bool _isBarrierEnabled;
        private readonly Guid _channelId;
        private readonly ICarContext _carContext;
        private readonly ICarViewerPanelParams _carViewerPanelParams;
        private readonly IPluginClientRights _pluginClientRights;

        private bool _isAutoSelectNewRecord;
        private bool _isGroupIdenticalPlates = false;
        /// <summary>
        /// Starts as true so that the first LoadElements call enters the load loop. It is also the
        /// flag that keeps that loop retrying, and a successful TryLoadElements clears it.
        /// </summary>
        private bool _isLoadingErrorDetected = true;
        private bool _isPlateVisible;
        /// <summary>
        /// Starts at the current time, so no pause is in force until DisabeTemporallyAutoSelection
        /// moves it forward.
        /// </summary>
        private DateTime _disabeAutoSelectionFinishTime = DateTime.UtcNow;

        private CarPanelAdditionalInfoTypes _carPanelAdditionalInfoType;
        private CarVisualizerParams _settings;
        /// <summary>
        /// Window in minutes inside which a repeat of the same plate is dropped when grouping is
        /// on. See CheckShouldSkip.
        /// </summary>
        private int maxIntervalBetweenEventForGroupingMin = 5;
        /// <summary>
        /// Passed by UpdateItems to LoadElements, so refills normally append rather than rebuild.
        /// Dispose sets it to false.
        /// </summary>
        private bool _needToLoadAndAppendAdditionalItems = true;

        /// <summary>
        /// Raised with the first, newest item of the list whenever auto-selection is allowed.
        /// </summary>
        public event Action<CarViewerPanelItemVm> AutoSelectedElementChanged;
        public event Action SelectedElementChanged;
        public event Action LicenseErrorStateChanged;

        public ICommand OpenBarrierCommand
        {
            get => NotifyPropertyGet(() => OpenBarrierCommand);
            set => NotifyPropertySet(() => OpenBarrierCommand, value);
        }

        public ICommand CloseBarrierCommand
        {
            get => NotifyPropertyGet(() => CloseBarrierCommand);
            set => NotifyPropertySet(() => CloseBarrierCommand, value);
        }

        public bool CanUseReports => _pluginClientRights.CanUseReports;
        public bool ModuleErrorOccurred
        {
            get => NotifyPropertyGet(() => ModuleErrorOccurred);
            set => NotifyPropertySet(() => ModuleErrorOccurred, value);
        }

        public bool IsPlateRecognDisplayed
        {
            get => NotifyPropertyGet(() => IsPlateRecognDisplayed);
            set => NotifyPropertySet(() => IsPlateRecognDisplayed, value);
        }

        public bool IsBarrierDisplayed
        {
            get => NotifyPropertyGet(() => IsBarrierDisplayed);
            set => NotifyPropertySet(() => IsBarrierDisplayed, value);
        }

        public bool CanAccessForEditingDatabase
        {
            get => NotifyPropertyGet(() => CanAccessForEditingDatabase);
            set => NotifyPropertySet(() => CanAccessForEditingDatabase, value);
        }

        public ICommand OpenReportsCommand
        {
            get => NotifyPropertyGet(() => OpenReportsCommand);
            set => NotifyPropertySet(() => OpenReportsCommand, value);
        }

        public ICommand AddToCarDatabaseCommand
        {
            get => NotifyPropertyGet(() => AddToCarDatabaseCommand);
            set => NotifyPropertySet(() => AddToCarDatabaseCommand, value);
        }

        public ICommand EditCarDatabaseCommand
        {
            get => NotifyPropertyGet(() => EditCarDatabaseCommand);
            set => NotifyPropertySet(() => EditCarDatabaseCommand, value);
        }

        public ObservableCollection<CarViewerPanelItemVm> Items
        {
            get => NotifyPropertyGet(() => Items);
            set => NotifyPropertySet(() => Items, value);
        }

        public ParkingZoneViewVm ParkingZoneViewVm
        {
            get => NotifyPropertyGet(() => ParkingZoneViewVm);
            set => NotifyPropertySet(() => ParkingZoneViewVm, value);
        }

        public bool AreElementsLoading
        {
            get => NotifyPropertyGet(() => AreElementsLoading);
            private set => NotifyPropertySet(() => AreElementsLoading, value);
        }

        public bool CanUseDatabase
        {
            get => NotifyPropertyGet(() => CanUseDatabase);
            set => NotifyPropertySet(() => CanUseDatabase, value);
        }

        public string ErrorMessage
        {
            get => NotifyPropertyGet(() => ErrorMessage);
            set => NotifyPropertySet(() => ErrorMessage, value);
        }

        public string ErrorHelperMessage
        {
            get => NotifyPropertyGet(() => ErrorHelperMessage);
            set => NotifyPropertySet(() => ErrorHelperMessage, value);
        }

        /// <summary>
        /// Rights are read once here, so later rights changes do not reach these flags. The
        /// subscription made at the end is removed in Dispose.
        /// </summary>
        public CarViewerPanelVm(Guid channelId, ICarContext carContext, ICarViewerPanelParams carViewerPanelParams, bool isBarrierEnabled)
        {
            _carViewerPanelParams = carViewerPanelParams;
            _isBarrierEnabled = isBarrierEnabled;
            _channelId = channelId;
            _carContext = carContext;
            Items = new ObservableCollection<CarViewerPanelItemVm>();
            _pluginClientRights = _carContext.PluginToolSet.PluginClientRights;
            CanAccessForEditingDatabase = _pluginClientRights.CanAccessEditingAnalystPluginsInClient;
            CanUseDatabase = _pluginClientRights.CanUseDatabase;

            OpenReportsCommand = new RelayCommand(OpenReports);
            EditCarDatabaseCommand = new RelayCommand(EditCarDatabase);
            AddToCarDatabaseCommand = new RelayCommand(AddToCarDatabase);

            carContext.DatabasePresenter.CarDatabaseModified += OnCarDatabaseModifiedAsync;
        }

        /// <summary>
        /// Removes the database subscription made in the constructor. It also turns off appending,
        /// so a later UpdateItems call loads without appending and the load loop stops once no
        /// error is flagged.
        /// </summary>
        public void Dispose()
        {
            if(_carContext?.DatabasePresenter != null)
                _carContext.DatabasePresenter.CarDatabaseModified -= OnCarDatabaseModifiedAsync;

            _needToLoadAndAppendAdditionalItems = false;
        }
        /// <summary>
        /// Recomputes both display flags from the last applied settings and the given visibility.
        /// Without applied settings, both flags are false. It also pushes the current
        /// ShowAdditionalInfo value to every item.
        /// </summary>
        public void UpdateDisplayParams(bool isPlateVisible)
        {
            _isPlateVisible = isPlateVisible;
            if (_settings != null)
            {
                IsPlateRecognDisplayed = _settings.ViewMode != CarPanelViewModes.ShowNone && _isPlateVisible;
                IsBarrierDisplayed = _isBarrierEnabled && _settings.IsShowBarrier && _isPlateVisible;
            }
            else
            {
                IsPlateRecognDisplayed = false;
                IsBarrierDisplayed = false;
            }

            foreach (var item in Items)
            {
                item.ShowAdditionalInfo = _carViewerPanelParams.ShowAdditionalInfo;
            }
        }
        /// <summary>
        /// Switches the panel into its error state and picks the settings texts or the license
        /// texts. It clears the loading flag so the view stops showing progress.
        /// </summary>
        public void NotifyAboutModuleError(bool isSettingsError = false)
        {
            ModuleErrorOccurred = true;
            ErrorMessage = isSettingsError ? Visualizator.ErrorSettingsHeader : Visualizator.ErrorLicanseHeader;
            ErrorHelperMessage = isSettingsError ? Visualizator.ErrorHelperMessage : Visualizator.ErrorLicense;
            ParkingZoneViewVm.IsLicenseError = true;
            AreElementsLoading = false;
        }


        /// <summary>
        /// The error flags are reset before any check, so even a rejected item clears the error
        /// display. A MaxItemsCount below 1 rejects every item.
        /// </summary>
        public void AddSlot(CarViewerPanelItemVm carItem, bool needUpdateItems = true)
        {
            ModuleErrorOccurred = false;
            ParkingZoneViewVm.IsLicenseError = false;
            var count = _carViewerPanelParams.MaxItemsCount;
            if (count < 1) return;

            // The item goes after the last entry that is newer than it. For example, with times
            // 10:05, 10:03 and 10:01 and a new item at 10:02, the last newer entry is at index 1,
            // so itemPlace is 2 and the item lands between 10:03 and 10:01.
            int itemPlace = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                if (carItem.DateTime < Items[i].DateTime)
                    itemPlace = i + 1;
            }
            // An item older than the whole kept range is rejected. When itemPlace equals the
            // limit, the item is still inserted and UpdateItems trims the list back down.
            if (itemPlace > count)
                return;

            // With grouping on, the space-insensitive time-window check replaces the exact check
            // below. With grouping off, only an item with the same time and the same plate string
            // is dropped.
            if (_isGroupIdenticalPlates && CheckShouldSkip(carItem))
            {
                return;
            }
            else
            {
                if (Items.Any(a => a.DateTime == carItem.DateTime && a.PlateStr == carItem.PlateStr))
                    return;
            }

            carItem.ShowAdditionalInfo = _carViewerPanelParams.ShowAdditionalInfo;
            Items.Insert(itemPlace, carItem);

            // TryLoadElements passes false during a full reload, so items are only placed there
            // and the auto-select runs once at the end of the load.
            if (needUpdateItems)
            {
                UpdateItems();
            }
        }

        /// <summary>
        /// Sets the end of the pause in UTC. RaiseItemAutoSelectedIfNeed only honours it while the
        /// remaining time is between 0 and DisableAutoSelectionMaxSeconds.
        /// </summary>
        public void DisabeTemporallyAutoSelection(double durationSeconds)
        {
            _disabeAutoSelectionFinishTime = DateTime.UtcNow.AddSeconds(durationSeconds);
        }
        public void LoadElements(bool needToLoadAndAppendAdditionalItems = false)
        {
            // Only one load loop runs at a time. A call made during a load is ignored rather than
            // queued.
            if (AreElementsLoading)
                return;

            // Not awaited. The loop reports its progress through AreElementsLoading and the error
            // properties.
            StartLoadElementsWhileNotSuccessAsync(needToLoadAndAppendAdditionalItems);
        }

        public void ApplyVisualizerParams(CarVisualizerParams settings)
        {
            _settings = settings;

            IsPlateRecognDisplayed = settings.ViewMode != CarPanelViewModes.ShowNone && _isPlateVisible;
            IsBarrierDisplayed = _isBarrierEnabled && settings.IsShowBarrier && _isPlateVisible;
            _isAutoSelectNewRecord = !settings.DisableAutoSelectNewRecord;

            // A change of the grouping mode sets the error flag so the load loop runs again. Since
            // no append is requested, that run clears Items and rebuilds them under the new rule.
            if (_isGroupIdenticalPlates != settings.IsGroupIdenticalPlates)
            {
                _isGroupIdenticalPlates = settings.IsGroupIdenticalPlates;
                _isLoadingErrorDetected = true;
                LoadElements();
            }

            _carPanelAdditionalInfoType = settings.CarPanelAdditionalInfoType;
            foreach (var item in Items)
            {
                item.CarPanelAdditionalInfoType = _carPanelAdditionalInfoType;
            }
        }

        /// <summary>
        /// When the list is short, it asks for a load and returns without auto-selecting, because
        /// the load itself auto-selects when it finishes. Otherwise it drops the oldest tail
        /// entries down to the limit.
        /// </summary>
        public void UpdateItems()
        {
            var carsCount = _carViewerPanelParams.MaxItemsCount;

            if (Items.Count < carsCount)
            {
                LoadElements(_needToLoadAndAppendAdditionalItems);
                return;
            }
            else
            {
                while (Items.Any() && Items.Count > carsCount)
                {
                    Items.RemoveAt(Items.Count - 1);
                }
            }

            RaiseItemAutoSelectedIfNeed();
        }

        private async void StartLoadElementsWhileNotSuccessAsync(bool needToLoadAndAppendAdditionalItems = false)
        {
            AreElementsLoading = true;
            try
            {
                var reader = _carContext.PluginToolSet.ArchiveEventsReader;
                // Runs at least once, because the error flag starts as true, and repeats only
                // while the error flag stays set. A successful TryLoadElements clears the flag, so
                // even an append request ends after one good pass.
                while(_isLoadingErrorDetected || needToLoadAndAppendAdditionalItems)
                {
                    try
                    {
                        var carRecords = await Task.Run(() => _carContext.ClientCache.GetRecordsAsync());

                        FindSpecialEventsResult result = await Task.Run(() =>
                        {
                            // The search is limited to this panel's channel and to plate events of
                            // every category.
                            var channels = SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { _channelId });
                            return reader.FindAsync(new SpecialEventsSearchParams(channels, PluginDefinition.PlateEventId, SelectedItems<EventCategories>.CreateAll(),
                                null, null, false, 0, MaxArchiveRequestItemsCount, null, new RawQueryOptions(), true, null));
                        });

                        TryLoadElements(result, carRecords, needToLoadAndAppendAdditionalItems);

                        // This point is reached with the flag still set only if something set it
                        // again during the pass. In that case the loop waits before the next try.
                        if (!_isLoadingErrorDetected)
                            break;
                        
                        await Task.Delay(TryLoadTimeoutMs);
                    }
                    catch(CarCommandLicenseException ex)
                    {
                        // Sets the error flag, so the loop tries again on its next pass.
                        SetLicenseErrorState(isLicenseErrorOccured: true);
                        PlateRecognitionCommon.Logger.LogInfo($"{ex}\nChannel {_channelId} has license errors. Fail loading database.");
                    }
                    catch (OperationCanceledException ope)
                    {
                        PlateRecognitionCommon.Logger.LogException(ope, "Error happends while trying load records");
                        // Cancellation ends the loop for good and leaves the list as it was.
                        break;
                    }
                    catch (Exception e)
                    {
                        PlateRecognitionCommon.Logger.LogException(e, "Error happends while trying TryLoadElementsAsync");
                        // Other failures are logged and retried after the delay, but only while
                        // the loop condition still holds.
                        await Task.Delay(TryLoadTimeoutMs);
                    }
                }

                // Reached only after the loop has ended.
                AreElementsLoading = false;
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Error happends while trying LoadElementsAsync");
            }
        }


        /// <summary>
        /// Plates are compared with spaces removed. The item is skipped when its time minus the
        /// time of any same-plate entry is under the window. For example, an entry at 10:00 with a
        /// new item at 10:03 gives 3 minutes, so it is skipped, while 10:06 gives 6 minutes and the
        /// item is kept. An older item at 9:50 gives -10, which is also under 5.
        /// </summary>
        private bool CheckShouldSkip(CarViewerPanelItemVm carItem)
        {
            var itemsWithSamePlate = Items.Where(x => x.PlateStr.Replace(" ", "") == carItem.PlateStr.Replace(" ", "")).ToList();
            
            if (!itemsWithSamePlate.Any())
                return false;

            foreach (var itemWithSamePlate in itemsWithSamePlate)
            {
                if ((carItem.DateTime - itemWithSamePlate.DateTime).TotalMinutes < maxIntervalBetweenEventForGroupingMin)
                {
                    return true;
                }
            }

            return false;
        }

        private void TryLoadElements(FindSpecialEventsResult result, List<CarRecord> carRecords, bool needToAppendNewItems)
        {
            // Without appending, the list is rebuilt from this result alone.
            if(!needToAppendNewItems)
                Items.Clear();

            foreach (var ev in result.Events)
            {
                // Each event from this search is cast to a plate event. The first catalog record
                // that matches the plate through Like, if any, is attached, and an Error category
                // marks the item as an alarm.
                var plateRecEv = (PlateRecognizedEvent)ev.RawEvent;
                var carRecord = carRecords.FirstOrDefault(record => record.Like(plateRecEv.PlateText));
                var isAlarm = ev.EventCategory == EventCategories.Error;
                var item = new CarViewerPanelItemVm(plateRecEv, ev.ChannelId, carRecord, _carContext.PluginToolSet, isAlarm)
                {
                    Direction = plateRecEv.Direction,
                    CarPanelAdditionalInfoType = _carPanelAdditionalInfoType
                };

                try
                {
                    // A failure on one event is logged and does not stop the others.
                    AddSlot(item, needToAppendNewItems);
                }
                catch (Exception e)
                {
                    PlateRecognitionCommon.Logger.LogException(e, "Error visualization error");
                }
            }

            // Clears the error flag, which is what ends the retry loop in
            // StartLoadElementsWhileNotSuccessAsync.
            SetLicenseErrorState(isLicenseErrorOccured: false);

            RaiseItemAutoSelectedIfNeed();
        }

        /// <summary>
        /// One flag drives both the retry loop and the error shown in the view, and listeners are
        /// told on every change.
        /// </summary>
        private void SetLicenseErrorState(bool isLicenseErrorOccured)
        {
            _isLoadingErrorDetected = isLicenseErrorOccured;
            ModuleErrorOccurred = isLicenseErrorOccured;
            LicenseErrorStateChanged?.Invoke();
        }

        /// <summary>
        /// Works on a copy of Items, so the background pass does not iterate the bound collection
        /// while it changes. Plates are compared with spaces removed. When several catalog records
        /// match, they are applied in turn and the last one wins. An item with no match has its
        /// catalog fields cleared.
        /// </summary>
        private async void OnCarDatabaseModifiedAsync()
        {
            try
            {
                var carCatalog = await _carContext.ClientCache.GetRecordsAsync();
                var itemsSnapshot = Items.ToList();
                await Task.Run(() =>
                {
                    foreach (var carReportRecordVm in itemsSnapshot)
                    {
                        var carsFromCatalog = carCatalog.Where(r => r.LicensePlateNumber.Replace(" ", string.Empty) == carReportRecordVm.PlateStr.Replace(" ", string.Empty));
                        foreach (var car in carsFromCatalog)
                            SetCarReportRecordVm(carReportRecordVm, car);

                        if (carCatalog.All(a => a.LicensePlateNumber.Replace(" ", string.Empty) != carReportRecordVm.PlateStr.Replace(" ", string.Empty)))
                            UnGroupCarReportRecordVm(carReportRecordVm);
                    }
                });
                SelectedElementChanged?.Invoke();
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Error on car database modified");
            }
        }

        private void SetCarReportRecordVm(CarViewerPanelItemVm carReportRecordVm, CarRecord source)
        {
            // The owner name is built in the order second, first, third name, separated by spaces.
            carReportRecordVm.CarOwner = source.CarOwnerSecondName + " " + source.CarOwnerFirstName + " " + source.CarOwnerThirdName;
            carReportRecordVm.CarModel = source.CarModel;
            carReportRecordVm.CarColor = source.CarColor;
            carReportRecordVm.AdditionalInfo = source.AdditionalInfo;
            carReportRecordVm.HasInCarDatabase = true;
            // Group names are joined with a comma and a space, for example "Staff" and "Guests"
            // become "Staff, Guests". With no groups, the string stays empty.
            var groupsStr = string.Empty;
            foreach (var group in source.Groups)
            {
                if (!string.IsNullOrEmpty(groupsStr))
                    groupsStr += ", ";
                groupsStr += group.Name;
            }
            carReportRecordVm.GroupsStr = groupsStr;
            var groupsColors = source.Groups.Select(group => BrushColorIntConverterHelper.GetColorFromInt(group.Color)).ToList();
            // The brush is cloned and frozen because this runs inside Task.Run, and only a frozen
            // WPF brush can be used from other threads.
            carReportRecordVm.GroupsBrush = BrushColorIntConverterHelper.GetBrushFromColor(groupsColors).CloneCurrentValue();
            carReportRecordVm.GroupsBrush.Freeze();
            carReportRecordVm.SetToolTip();
            carReportRecordVm.CarPanelAdditionalInfoType = _carPanelAdditionalInfoType;
        }

        private void UnGroupCarReportRecordVm(CarViewerPanelItemVm carReportRecordVm)
        {
            carReportRecordVm.CarOwner = string.Empty;
            carReportRecordVm.CarModel = string.Empty;
            carReportRecordVm.CarColor = string.Empty;
            carReportRecordVm.AdditionalInfo = string.Empty;
            carReportRecordVm.TooltipText = string.Empty;
            carReportRecordVm.HasInCarDatabase = false;
            // Clearing the record also removes the alarm mark set when the item was built.
            carReportRecordVm.IsAlarm = false;
            carReportRecordVm.GroupsStr = string.Empty;
            // An empty colour list gives the brush used for items without groups. It is frozen for
            // the same cross-thread reason as in SetCarReportRecordVm.
            carReportRecordVm.GroupsBrush = BrushColorIntConverterHelper.GetBrushFromColor(new List<System.Windows.Media.Color>()).CloneCurrentValue();
            carReportRecordVm.GroupsBrush.Freeze();
            carReportRecordVm.SetToolTip();
            carReportRecordVm.CarPanelAdditionalInfoType = _carPanelAdditionalInfoType;
        }

        /// <summary>
        /// The command parameter must be a panel item, otherwise nothing happens. Only its plate
        /// text is handed to the database presenter.
        /// </summary>
        private void AddToCarDatabase(object sender)
        {
            var carReportRecordVm = sender as CarViewerPanelItemVm;
            if (carReportRecordVm == null)
                return;
            _carContext.DatabasePresenter.AddNewRecord(carReportRecordVm.PlateStr);
        }

        private void EditCarDatabase(object sender)
        {
            var carReportRecordVm = sender as CarViewerPanelItemVm;
            if (carReportRecordVm == null)
                return;
            _carContext.DatabasePresenter.UpdateRecord(carReportRecordVm.PlateStr);
        }

        /// <summary>
        /// Without an item parameter, reports open with an empty plate filter. The plugin id is
        /// resolved from the configuration tree for this panel's channel.
        /// </summary>
        private void OpenReports(object sender)
        {
            var vm = sender as CarViewerPanelItemVm;
            var channelConfigPackage = _carContext.PluginToolSet.ConfigReader.RootSecObjectDescription;
            var pluginGuid = CarUtils.GetPluginIdByChannel(channelConfigPackage, _channelId);
            var reportSettings = new CarPluginReportSettings(vm != null ? vm.PlateStr : string.Empty);
            _carContext.PluginToolSet.InteractionController.OpenReports(pluginGuid, reportSettings);
        }

        private void RaiseItemAutoSelectedIfNeed()
        {
            if (!_isAutoSelectNewRecord)
                return;

            if (Items.Count < 1)
                return;

            // The pause only counts while it ends within the next 0 to 60 seconds. For example,
            // pausing for 30 seconds leaves 30 and selection is skipped. Pausing for 120 seconds
            // leaves 120, which is not under 60, so selection still fires. Once the end time has
            // passed, the value is negative and selection fires again.
            var autoSelectionDisabeSeconds = (_disabeAutoSelectionFinishTime - DateTime.UtcNow).TotalSeconds;
            var hasTimeToDisabeAutoSelection = autoSelectionDisabeSeconds > 0 && autoSelectionDisabeSeconds < DisableAutoSelectionMaxSeconds;
            if (hasTimeToDisabeAutoSelection)
                return;

            AutoSelectedElementChanged(Items.First());
        }
    }
}
