/*
 * Keeps a bounded, newest-first list of recognized-plate events for one channel and exposes it to
 * a WPF view with display flags and database and report commands. Loading runs asynchronously: it
 * reads the car catalog from the client cache and the latest plate events for the channel from the
 * archive, builds an item view model for each event, and feeds each one through AddSlot. AddSlot
 * orders the items by time, drops duplicates, optionally groups repeated plates and leaves
 * trimming to the size the panel reports. A retry loop keeps reloading while the shared
 * isLoadingErrorDetected flag is set, and a successful pass clears it. Car database changes
 * re-match the existing items against the catalog. Auto-selection of the first item is raised
 * after loads and trims unless settings or a temporary suppression window prevent it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using AutoVPRSPlugin;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Report;
using PlateRecognition.Common;
using GUISDK.Controls;

namespace PlateRecognition.Client.Visualizing
{
    class CarViewerPanelVm : GUISDK.Helpers.BaseViewModel, IDisposable
    {
        /// <summary>
        /// Upper bound on the number of plate events one archive request returns; it is the count
        /// passed in SpecialEventsSearchParams.
        /// </summary>
        const int MaxArchiveRequestItemsCount = 20;
        /// <summary>
        /// Width, in seconds before disabeAutoSelectionFinishTime, of the window in which
        /// RaiseItemAutoSelectedIfNeed stays silent.
        /// </summary>
        const int DisabeAutoSelectionMaxSeconds = 60;
        /// <summary>
        /// Pause in milliseconds before the loading loop retries after a pass that failed or left
        /// the error flag set.
        /// </summary>
        const int TryLoadTimeoutMs = 2000;

        readonly bool isPlateRecognEnabled;
        readonly bool isBarrierEnabled;
        bool isAutoSelectNewRecord;
        bool isGroupIdenticalPlates;
        /// <summary>
        /// Starts true so that the first LoadElements enters the retry loop even when no append is
        /// requested; TryLoadElements clears it through SetLicenseErrorState(false).
        /// </summary>
        bool isLoadingErrorDetected = true;
        readonly Guid channelid;
        readonly ICarContext carContext;
        readonly ICarViewerPanelSizeGetter carViewerPanelSizeGetter;
        bool isPlateVisible;
        /// <summary>
        /// Starting at the current time leaves the remaining suppression at zero or below, so
        /// auto-selection is active until DisabeTemporallyAutoSelection moves this forward.
        /// </summary>
        DateTime disabeAutoSelectionFinishTime = DateTime.UtcNow;
        /// <summary>
        /// When grouping is on, entries with the same plate that are fewer than this many minutes
        /// apart are kept as one.
        /// </summary>
        int maxIntervalBetweenEventForGroupingMin = 5;
        CarPanelAdditionalInfoTypes carPanelAdditionalInfoType;
        CarVisualizerParams settings;
        /// <summary>
        /// UpdateItems passes this to LoadElements when the list is short; Dispose sets it false,
        /// so later reloads replace the list instead of appending.
        /// </summary>
        bool needToLoadAndAppendAdditionalItems = true;

        public event Action<CarViewerPanelItemVm> AutoSelectedElementChanged;
        public event Action SelectedElementChanged;
        public event Action LicenseErrorStateChanged;

        /// <summary>
        /// The commands and database permission flags are set once here, and Dispose removes the
        /// database-modified subscription made at the end.
        /// </summary>
        public CarViewerPanelVm(
            Guid channelId,
            ICarContext carContext,
            ICarViewerPanelSizeGetter carViewerPanelSizeGetter,
            bool isPlateRecognEnabled,
            bool isBarrierEnabled)
        {
            this.carViewerPanelSizeGetter = carViewerPanelSizeGetter;
            this.isPlateRecognEnabled = isPlateRecognEnabled;
            this.isBarrierEnabled = isBarrierEnabled;

            this.channelid = channelId;
            this.carContext = carContext;
            Items = new System.Collections.ObjectModel.ObservableCollection<CarViewerPanelItemVm>();

            CanAccessForEditingDatabase = carContext.PluginToolSet.CanAccessEditingAnalystPluginsInClient;
            CanUseDatabase = carContext.PluginToolSet.CanUseDatabase;
            this.OpenReportsCommand = new RelayCommand(this.OpenReports);
            this.EditCarDatabaseCommand = new RelayCommand(this.EditCarDatabase);
            this.AddToCarDatabaseCommand = new RelayCommand(this.AddToCarDatabase);
            this.carContext.DatabasePresenter.CarDatabaseModified += this.OnCarDatabaseModifiedAsync;
        }

        public System.Windows.Input.ICommand OpenBarrierCommand
        {
            get { return NotifyPropertyGet(() => OpenBarrierCommand); }
            set { NotifyPropertySet(() => OpenBarrierCommand, value); }
        }

        public System.Windows.Input.ICommand CloseBarrierCommand
        {
            get { return NotifyPropertyGet(() => CloseBarrierCommand); }
            set { NotifyPropertySet(() => CloseBarrierCommand, value); }
        }

        public bool CanUseReports => carContext.PluginToolSet.CanUseReports;

        public bool IsLisenseError
        {
            get { return NotifyPropertyGet(() => IsLisenseError); }
            set { NotifyPropertySet(() => IsLisenseError, value); }
        }

        public bool IsPlateRecognDisplayed
        {
            get { return NotifyPropertyGet(() => IsPlateRecognDisplayed); }
            set { NotifyPropertySet(() => IsPlateRecognDisplayed, value); }
        }

        public bool IsBarrierDisplayed
        {
            get { return NotifyPropertyGet(() => IsBarrierDisplayed); }
            set { NotifyPropertySet(() => IsBarrierDisplayed, value); }
        }

        public bool CanAccessForEditingDatabase
        {
            get { return NotifyPropertyGet(() => CanAccessForEditingDatabase); }
            set { NotifyPropertySet(() => CanAccessForEditingDatabase, value); }
        }

        public System.Windows.Input.ICommand OpenReportsCommand
        {
            get { return NotifyPropertyGet(() => OpenReportsCommand); }
            set { NotifyPropertySet(() => OpenReportsCommand, value); }
        }

        public System.Windows.Input.ICommand AddToCarDatabaseCommand
        {
            get { return NotifyPropertyGet(() => AddToCarDatabaseCommand); }
            set { NotifyPropertySet(() => AddToCarDatabaseCommand, value); }
        }

        //редактировать в базе
        public System.Windows.Input.ICommand EditCarDatabaseCommand
        {
            get { return NotifyPropertyGet(() => EditCarDatabaseCommand); }
            set { NotifyPropertySet(() => EditCarDatabaseCommand, value); }
        }

        public System.Collections.ObjectModel.ObservableCollection<CarViewerPanelItemVm> Items
        {
            get { return NotifyPropertyGet(() => Items); }
            set { NotifyPropertySet(() => Items, value); }
        }

        public bool AreElementsLoading
        {
            get { return NotifyPropertyGet(() => AreElementsLoading); }
            private set { NotifyPropertySet(() => AreElementsLoading, value); }
        }

        public bool CanUseDatabase
        {
            get { return NotifyPropertyGet(() => CanUseDatabase); }
            set { NotifyPropertySet(() => CanUseDatabase, value); }
        }

        public void Dispose()
        {
            if (carContext?.DatabasePresenter != null)
            {
                this.carContext.DatabasePresenter.CarDatabaseModified -= this.OnCarDatabaseModifiedAsync;
            }
            needToLoadAndAppendAdditionalItems = false;
        }

        /// <summary>
        /// Each flag needs the plugin feature, the applied settings and plate visibility together;
        /// before any settings are applied, both flags stay false. Existing items also take the
        /// current sizes from the size getter.
        /// </summary>
        public void UpdateDisplayParams(bool isPlateVisible)
        {
            this.isPlateVisible = isPlateVisible;
            if (settings != null)
            {
                IsPlateRecognDisplayed = isPlateRecognEnabled &&
                                         settings.ViewMode != CarPanelViewModes.ShowNone && isPlateVisible;
                IsBarrierDisplayed = isBarrierEnabled && settings.IsShowBarrier && isPlateVisible;
            }
            else
            {
                IsPlateRecognDisplayed = false;
                IsBarrierDisplayed = false;
            }
            foreach (var item in Items)
            {
                item.ShowAdditionalInfo = carViewerPanelSizeGetter.ShowAdditionalInfo;
                item.ItemWidth = carViewerPanelSizeGetter.ItemWidth;
                item.ItemHeight = carViewerPanelSizeGetter.OneItemHeight;
                item.AdditionalInfoWidth = carViewerPanelSizeGetter.AdditionalInfoWidth;
            }
        }

        /// <summary>
        /// Only the visible state changes here; isLoadingErrorDetected is left as it is, so a
        /// running retry loop is not affected.
        /// </summary>
        public void NotifyAboutLicenseErrorOccured()
        {
            IsLisenseError = true;
            AreElementsLoading = false;
        }

        /// <summary>
        /// Inserts an item in descending time order and returns early for a zero panel size, a
        /// position past the visible capacity, a grouped repeat or an exact duplicate; a successful
        /// add also clears the license error display.
        /// </summary>
        public void AddSlot(CarViewerPanelItemVm carItem, bool needUpdateItems = true)
        {
            IsLisenseError = false;
            var maxItemsCount = carViewerPanelSizeGetter.MaxItemsCount;
            if (maxItemsCount < 1)
            {
                return;
            }
            // The item goes after the last entry that is strictly newer. For example, with times
            // 10:05, 10:03 and 10:01 and a new 10:02, indexes 0 and 1 are newer, so insertPos is
            // 2; an item newer than every entry gets 0.
            int insertPos = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                if (carItem.DateTime < Items[i].DateTime)
                {
                    insertPos = i + 1;
                }
            }

            // A position equal to the maximum is still inserted, and the extra tail item is
            // removed later by UpdateItems.
            if (insertPos > maxItemsCount)
            {
                return;
            }


            if (isGroupIdenticalPlates)
            {
                if (CheckShouldSkip(carItem))
                {
                    return;
                }
            }

            // Reloads return events already shown, so an item with the same time and plate text is
            // ignored.
            if (Items.Any(a => a.DateTime == carItem.DateTime && a.PlateStr == carItem.PlateStr))
            {
                return;
            }

            carItem.ItemHeight = carViewerPanelSizeGetter.OneItemHeight;
            carItem.ItemWidth = carViewerPanelSizeGetter.ItemWidth;
            carItem.AdditionalInfoWidth = carViewerPanelSizeGetter.AdditionalInfoWidth;
            carItem.ShowAdditionalInfo = carViewerPanelSizeGetter.ShowAdditionalInfo;
            Items.Insert(insertPos, carItem);
            // In replace mode TryLoadElements passes false, so trimming and further loading are
            // not started for each item while the list is being rebuilt.
            if (needUpdateItems)
            {
                UpdateItems();
            }
        }

        /// <summary>
        /// For example, 30 seconds suppresses auto-selection for 30 seconds. With 120 seconds, the
        /// remaining time stays above DisabeAutoSelectionMaxSeconds for about the first minute, so
        /// suppression covers only the last 60 seconds.
        /// </summary>
        public void DisabeTemporallyAutoSelection(double durationSeconds)
        {
            disabeAutoSelectionFinishTime = DateTime.UtcNow.AddSeconds(durationSeconds);
        }

        /// <summary>
        /// A load already in progress makes this a no-op, so at most one retry loop runs at a time.
        /// </summary>
        public void LoadElements(bool needToLoadAndAppendAdditionalItems = false)
        {
            if (AreElementsLoading)
            {
                return;
            }
            StartLoadElementsWhileNotSuccessAsync(needToLoadAndAppendAdditionalItems);
        }

        /// <summary>
        /// Setting the grouping mode changes which items AddSlot accepts, so the whole list is
        /// reloaded; other settings only refresh the flags and the additional-info type of each
        /// item.
        /// </summary>
        public void ApplyVisualizerParams(CarVisualizerParams settings)
        {
            this.settings = settings;
            IsPlateRecognDisplayed = isPlateRecognEnabled &&
                                     settings.ViewMode != CarPanelViewModes.ShowNone && isPlateVisible;
            IsBarrierDisplayed = isBarrierEnabled && settings.IsShowBarrier && isPlateVisible;
            isAutoSelectNewRecord = !settings.DisableAutoSelectNewRecord;
            if (this.isGroupIdenticalPlates != settings.IsGroupIdenticalPlates)
            {
                this.isGroupIdenticalPlates = settings.IsGroupIdenticalPlates;
                // LoadElements is called without an append request, so the loop condition depends
                // on this flag; without setting it, no reload would happen after a successful
                // load.
                this.isLoadingErrorDetected = true;
                LoadElements();
            }

            carPanelAdditionalInfoType = settings.CarPanelAdditionalInfoType;
            foreach (var item in Items)
            {
                item.CarPanelAdditionalInfoType = carPanelAdditionalInfoType;
            }
        }

        /// <summary>
        /// A list shorter than the panel capacity triggers a load and returns before
        /// auto-selection; otherwise items are removed from the oldest end until the count fits.
        /// </summary>
        public void UpdateItems()
        {
            var max = carViewerPanelSizeGetter.MaxItemsCount;
            if (Items.Count < max)
            {
                LoadElements(needToLoadAndAppendAdditionalItems);
                return;
            }
            while (Items.Any() && Items.Count > max)
            {
                Items.RemoveAt(Items.Count - 1);
            }
            RaiseItemAutoSelectedIfNeed();
        }

        /// <summary>
        /// Exceptions are handled inside because this method is async void; the parameter shadows
        /// the field of the same name.
        /// </summary>
        async void StartLoadElementsWhileNotSuccessAsync(bool needToLoadAndAppendAdditionalItems = false)
        {
            AreElementsLoading = true;
            try
            {
                var reader = carContext.PluginToolSet.ArchiveEventsReader;
                // After a pass without error the loop breaks even in append mode, so an append
                // runs once; error passes repeat.
                while (isLoadingErrorDetected | needToLoadAndAppendAdditionalItems)
                {
                    try
                    {
                        // Both the catalog read and the archive search run on the thread pool, and
                        // TryLoadElements then continues on the caller's context.
                        var carRecords = await Task.Run(() => carContext.ClientCache.GetRecordsAsync());
                        var result = await Task.Run(() => reader.FindSpecialEvents(
                            new SpecialEventsSearchParams(
                                SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid>{ channelid}),
                                PluginDefinition.PlateEventId,
                                SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateAll(),
                                null, null, false, 0, MaxArchiveRequestItemsCount,
                                null, new RawQueryOptions(), true, null)
                        ));
                        TryLoadElements(result, carRecords, needToLoadAndAppendAdditionalItems);
                        if (!isLoadingErrorDetected)
                        {
                            break;
                        }
                        await Task.Delay(TryLoadTimeoutMs);
                    }
                    catch (CarCommandLicenseException e)
                    {
                        // The license error keeps isLoadingErrorDetected true, so the loop goes
                        // round again and starts the next attempt at once.
                        SetLicenseErrorState(true);
                        PlateRecognitionCommon.Logger.LogInfo($"{e}\nChannel {channelid} has license errors. Fail loading database.");
                    }
                    catch (OperationCanceledException e)
                    {
                        // Cancellation ends the loop without retrying.
                        PlateRecognitionCommon.Logger.LogException(e, "Error happends while trying load records");
                        break;
                    }
                    catch (Exception e)
                    {
                        // Other failures leave the error flag as it was, so the loop retries after
                        // the pause only if a previous error is still set or an append was
                        // requested.
                        PlateRecognitionCommon.Logger.LogException(e, "Error happends while trying TryLoadElementsAsync");
                        await Task.Delay(TryLoadTimeoutMs);
                    }
                }
                AreElementsLoading = false;
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Error happends while trying LoadElementsAsync");
            }
        }

        /// <summary>
        /// Plates are compared with spaces removed. With the 5-minute limit, a new 10:02 item is
        /// skipped next to a 09:59 entry (3 minutes) or a 10:05 entry (-3 minutes, also below 5),
        /// but not next to a 09:55 entry (7 minutes).
        /// </summary>
        bool CheckShouldSkip(CarViewerPanelItemVm carItem)
        {
            var plateRecordsWithEqualTextWithoudDots =
                Items.Where(x =>
                        x.PlateStr.Replace(" ", "") == carItem.PlateStr.Replace(" ", ""))
                    .ToList();

            if (!plateRecordsWithEqualTextWithoudDots.Any())
            {
                return false;
            }

            foreach (var item in plateRecordsWithEqualTextWithoudDots)
            {
                if ((carItem.DateTime - item.DateTime).TotalMinutes < maxIntervalBetweenEventForGroupingMin)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// In replace mode the list is cleared first, and each archive event is matched to the
        /// first catalog record whose Like accepts the plate text, or to none.
        /// </summary>
        void TryLoadElements(FindSpecialEventsResult result, List<CarRecord> carRecords, bool needToAppendNewItems)
        {
            if (!needToAppendNewItems)
            {
                Items.Clear();
            }
            foreach (var arcEvent in result.Events)
            {
                var plateRecEv = (PlateRecognizedEvent)arcEvent.RawEvent;
                var carRecord = carRecords.FirstOrDefault(record => record.Like(plateRecEv.PlateText));
                var carItem = new CarViewerPanelItemVm(
                    plateRecEv,
                    arcEvent.ChannelId,
                    carRecord,
                    carContext.PluginToolSet,
                    arcEvent.EventCategory == Gardalor.RealTimeFrameProviding.EventCategories.Alarm)
                {
                    Direction = plateRecEv.Direction,
                    CarPanelAdditionalInfoType = carPanelAdditionalInfoType
                };
                try
                {
                    // A failure while adding one event is logged, and the remaining events are
                    // still processed.
                    AddSlot(carItem, needToAppendNewItems);
                }
                catch (Exception ex)
                {
                    PlateRecognitionCommon.Logger.LogException(ex, "Ошибка при визуализации события");
                }
            }
            // Reaching this point counts as a successful load, which clears the error flag and
            // ends the retry loop.
            SetLicenseErrorState(false);
            RaiseItemAutoSelectedIfNeed();
        }

        void SetLicenseErrorState(bool isLicenseErrorOccured)
        {
            // The field drives the retry loop, while the property and the event update the view.
            this.isLoadingErrorDetected = isLicenseErrorOccured;
            IsLisenseError = isLicenseErrorOccured;
            LicenseErrorStateChanged?.Invoke();
        }

        /// <summary>
        /// Re-matches every shown item against the refreshed catalog on a background thread, then
        /// notifies listeners through SelectedElementChanged.
        /// </summary>
        async void OnCarDatabaseModifiedAsync()
        {
            try
            {
                var carCatalog = await carContext.ClientCache.GetRecordsAsync();
                // A copy is enumerated so that the background loop does not walk the observable
                // collection while it is being changed.
                var itemsSnapshot = Items.ToList();
                await Task.Run(() =>
                {
                    foreach (var carReportRecordVm in itemsSnapshot)
                    {
                        // If several catalog records share the plate, each one is applied in turn,
                        // and the last one determines the final values.
                        foreach (var source in carCatalog.Where(r =>
                            r.LicensePlateNumber.Replace(" ", string.Empty) ==
                            carReportRecordVm.PlateStr.Replace(" ", string.Empty)))
                        {
                            SetCarReportRecordVm(carReportRecordVm, source);
                        }

                        // An item with no matching plate in the catalog has all of its
                        // database-derived data cleared.
                        if (carCatalog.All(a =>
                            a.LicensePlateNumber.Replace(" ", string.Empty) !=
                            carReportRecordVm.PlateStr.Replace(" ", string.Empty)))
                        {
                            UnGroupCarReportRecordVm(carReportRecordVm);
                        }
                    }
                });
                SelectedElementChanged?.Invoke();
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Error on car database modified");
            }
        }

        private void SetCarReportRecordVm(CarViewerPanelItemVm carReportRecordVm, CarRecord source)
        {
            // The owner name is built as second, first and third name separated by spaces; group
            // names are joined with ", ", so groups A and B give "A, B".
            carReportRecordVm.CarOwner = $"{source.CarOwnerSecondName} {source.CarOwnerFirstName} {source.CarOwnerThirdName}";
            carReportRecordVm.CarModel = source.CarModel;
            carReportRecordVm.CarColor = source.CarColor;
            carReportRecordVm.AdditionalInfo = source.AdditionalInfo;
            carReportRecordVm.HasInCarDatabase = true;
            var groupsString = string.Empty;
            foreach (var group in source.Groups)
            {
                if (!string.IsNullOrEmpty(groupsString))
                {
                    groupsString += ", ";
                }
                groupsString += group.Name;
            }
            carReportRecordVm.GroupsStr = groupsString;
            var colorsCarGroups = source.Groups.Select(group => BrushColorIntConverterHelper.GetColorFromInt(group.Color)).ToList();
            // This can run on a background thread, so the brush is frozen to make it usable from
            // the UI thread.
            carReportRecordVm.GroupsBrush = BrushColorIntConverterHelper.GetBrushFromColor(colorsCarGroups).CloneCurrentValue();
            carReportRecordVm.GroupsBrush.Freeze();
            carReportRecordVm.SetToolTip();
            carReportRecordVm.CarPanelAdditionalInfoType = carPanelAdditionalInfoType;
        }

        /// <summary>
        /// Resets every field that SetCarReportRecordVm fills and also clears the alarm mark,
        /// leaving an empty group brush.
        /// </summary>
        private void UnGroupCarReportRecordVm(CarViewerPanelItemVm carReportRecordVm)
        {
            carReportRecordVm.CarOwner = string.Empty;
            carReportRecordVm.CarModel = string.Empty;
            carReportRecordVm.CarColor = string.Empty;
            carReportRecordVm.AdditionalInfo = string.Empty;
            carReportRecordVm.TooltipText = string.Empty;
            carReportRecordVm.HasInCarDatabase = false;
            carReportRecordVm.IsAlarm = false;
            carReportRecordVm.GroupsStr = string.Empty;
            carReportRecordVm.GroupsBrush = BrushColorIntConverterHelper.GetBrushFromColor(new List<System.Windows.Media.Color>()).CloneCurrentValue();
            carReportRecordVm.GroupsBrush.Freeze();
            carReportRecordVm.SetToolTip();
            carReportRecordVm.CarPanelAdditionalInfoType = carPanelAdditionalInfoType;
        }

        void AddToCarDatabase(object sender)
        {
            // A command parameter that is not an item view model is ignored.
            if (!(sender is CarViewerPanelItemVm carItemVm))
            {
                return;
            }
            carContext.DatabasePresenter.AddNewRecord(carItemVm.PlateStr);
        }

        void EditCarDatabase(object sender)
        {
            if (!(sender is CarViewerPanelItemVm carItemVm))
            {
                return;
            }
            carContext.DatabasePresenter.UpdateRecord(carItemVm.PlateStr);
        }

        void OpenReports(object sender)
        {   //открыть отчеты
            // A missing or different parameter opens the reports with an empty plate filter.
            var carViewerPanelItemVm = sender as CarViewerPanelItemVm;
            var pluginid = new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9");
            var reportSettings = new CarPluginReportSettings(carViewerPanelItemVm != null ? carViewerPanelItemVm.PlateStr : string.Empty);          
            this.carContext.PluginToolSet.InteractionController.OpenReports(pluginid, reportSettings);
        }

        private void RaiseItemAutoSelectedIfNeed()
        {
            if (!isAutoSelectNewRecord)
            {
                return;
            }

            if (Items.Count < 1)
            {
                return;
            }

            // Remaining suppression in seconds; auto-selection is skipped only while it is between
            // 0 and DisabeAutoSelectionMaxSeconds.
            var diff = (disabeAutoSelectionFinishTime - DateTime.UtcNow).TotalSeconds;
            if (diff > 0 && diff < DisabeAutoSelectionMaxSeconds)
            {
                return;
            }
            // The first item is the newest because AddSlot keeps the list in descending time
            // order.
            AutoSelectedElementChanged(Items.First());
        }
    }
}
