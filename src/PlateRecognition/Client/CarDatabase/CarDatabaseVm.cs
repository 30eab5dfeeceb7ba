/*
 * View model for a car plate database window. It loads records and groups from
 * PlateDatabaseClientCache, wraps each record in CarDatabaseRecordVm, and shows them through an
 * ICollectionView whose filter predicate reads the filter properties. Commands bound from the view
 * handle search, clearing filters, adding, editing, saving and deleting records, CSV import and
 * export, the groups editor, reports and cache refresh. The in-memory _allRecords list is shared
 * state: loading refills it, save and delete change it alongside the cache, and
 * RefreshRecordsAsync re-applies the filter. Edit state lives in _isNewRecord and
 * _lastSelectedItem, which are set when the editor opens and reset on save or close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;
using FaceVACSPlugin.GUI;
using Localization;
using PlateRecognition.Client.CarDatabase;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.ImportExport;
using PlateRecognition.Client.Report;
using PlateRecognition.Common;
using LocalizationStrings = Localization.Strings.AutoVPRSPlugin.CarCatalog;

namespace PlateRecognition.Client.CarDatabase
{
    /// <summary>
    /// Вью-Модель для окна Базы Данных Машин
    /// </summary>
    internal class CarDatabaseVm : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Editing permission, read once in the constructor. The can-execute predicates of the
        /// import, add, save, edit, delete and groups-editor commands test it, and so does the
        /// double-click command of every record.
        /// </summary>
        private readonly bool _canEdit;
        private readonly IPluginClientToolSet _pluginToolSet;
        private readonly Guid _carAnalystId;
        /// <summary>
        /// Backing list for Records. The collection view wraps this list, so adds and removes show
        /// in the grid only after the view is refreshed.
        /// </summary>
        private readonly List<CarDatabaseRecordVm> _allRecords;
        private readonly PlateDatabaseClientCache _databaseClientCache;
        /// <summary>
        /// True from opening the editor with a new record until save or close. SaveRecordAsync uses
        /// it to choose between add and update, and to decide whether the record enters
        /// _allRecords.
        /// </summary>
        private bool _isNewRecord;
        /// <summary>
        /// Rollback snapshot. OpenRecordEditor stores a copy of the selected record here, and
        /// CloseRecordEditor copies it back into SelectedRecord. When a new record is opened, it
        /// holds the selection that was current before the new record replaced it.
        /// </summary>
        private CarDatabaseRecordVm _lastSelectedItem;
        /// <summary>
        /// Holds a plate number only while PrepareDatabaseToEditingRecord runs, and is set back to
        /// empty at its end.
        /// </summary>
        private string _plateNumberToEdit;

        public CarDatabaseVm(IPluginClientToolSet pluginToolSet, PlateDatabaseClientCache databaseClientCache)
        {
            // Created first, so the delete and double-click paths can read Count before any
            // records are loaded.
            SelectedRecordList = new List<CarDatabaseRecordVm>();
            _pluginToolSet = pluginToolSet;
            _databaseClientCache = databaseClientCache;

            // Handlers are attached before StartLoadingGroups, so any update events raised by that
            // first load reach this view model. OnGroupsUpdated then reloads the records.
            GroupsEditorVm = new CarDatabaseGroupsEditorVm(_databaseClientCache);
            GroupsEditorVm.GroupsUpdated += OnGroupsUpdated;
            // GroupsUpdating turns on the busy flag. ReloadRecordsAsync clears it in its finally
            // block once the groups update has led to a reload.
            GroupsEditorVm.GroupsUpdating += () => IsLoadingData = true;
            GroupsEditorVm.ShowErrorInfo += s => ShowInfo?.Invoke(s);
            GroupsEditorVm.StartLoadingGroups();

            _canEdit = pluginToolSet.CanAccessEditingAnalystPluginsInClient;

            // A RelayCommand without a predicate stays executable regardless of edit rights. This
            // applies to export, search, clearing filters, leaving the editor, reports and cache
            // refresh.
            ExportCommand = new RelayCommand(ExportRecordsToCsvAsync);
            ImportCommand = new RelayCommand(ImportRecordsFromCsvAsync, o => _canEdit);

            SearchCommand = new RelayCommand(FilterRecordsAsync);
            ClearSearchFiltersCommand = new RelayCommand(ClearRecordsFiltersAsync);
            AddNewRecordCommand = new RelayCommand(OpenRecordEditorWithNewRecordAsync, o => _canEdit);
            SaveRecordCommand = new RelayCommand(SaveRecordAsync, o => _canEdit);
            EditRecordCommand = new RelayCommand(OpenRecordEditor, o => _canEdit);
            DeleteRecordCommand = new RelayCommand(DeleteSelectedRecordAsync, o => _canEdit);
            ExitEditModeCommand = new RelayCommand(CloseRecordEditor);
            OpenGroupsEditorCommand = new RelayCommand(OpenGroupsEditor, o => _canEdit);
            OpenReportsCommand = new RelayCommand(OpenReports);
            UpdateCacheCommand = new RelayCommand(UpdateCacheAsync);

            // CarDatabases is get-only, so it can only be assigned in the constructor. The second
            // assignment replaces the empty collection with the provider's list.
            var provider = new PlateDatabaseDescriptionProvider(pluginToolSet);
            CarDatabases = new ObservableCollection<PlateDatabaseDescription>();
            CarDatabases = provider.GetAllDescriptions();
            // NotifyPropertySet is called directly instead of the SelectedCarDatabase setter, so
            // the initial selection does not raise CarDatabaseUpdated.
            NotifyPropertySet(() => SelectedCarDatabase, databaseClientCache.PlateDatabaseDescription);
            // Starts empty. PrepareDataAsync replaces it with one unchecked item per group.
            GroupsFilter = new ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm>();
            _allRecords = new List<CarDatabaseRecordVm>();
        }

        /// <summary>
        /// Raised by the SelectedCarDatabase setter each time the user picks a database.
        /// </summary>
        public event Action CarDatabaseUpdated;
        /// <summary>
        /// Raised after the reports window is requested, so the owner can close this window.
        /// </summary>
        public event Action CarDatabaseClosed;
        /// <summary>
        /// Raised after a save, a delete, closing the editor, or a groups update, even when the
        /// reload that follows a groups update fails.
        /// </summary>
        public event Action CarDatabaseModified;
        /// <summary>
        /// Carries user-facing text: import and export results, duplicate-plate errors and groups
        /// editor errors.
        /// </summary>
        public event Action<string> ShowInfo;

        /// <summary>
        /// Нажат ли Ctrl на клавиатуре
        /// </summary>
        public bool IsCtrlPressed { get; set; }

        /// <summary>
        /// Выделенная запись
        /// </summary>
        public CarDatabaseRecordVm SelectedRecord
        {
            get => NotifyPropertyGet(() => SelectedRecord);
            set => NotifyPropertySet(() => SelectedRecord, value);
        }

        /// <summary>
        /// Выделенные записи
        /// </summary>
        public List<CarDatabaseRecordVm> SelectedRecordList
        {
            get => NotifyPropertyGet(() => SelectedRecordList);
            // The list instance is replaced only in the constructor. The delete path removes items
            // from this same instance.
            private set => NotifyPropertySet(() => SelectedRecordList, value);
        }

        /// <summary>
        /// Все записи
        /// </summary>
        public ICollectionView Records
        {
            get => NotifyPropertyGet(() => Records);
            // RefreshRecordsAsync and PrepareDataAsync set this to null and then back, so bindings
            // get two change notifications and re-read the view.
            private set => NotifyPropertySet(() => Records, value);
        }

        /// <summary>
        /// Editor header text. It becomes the add caption or the edit caption when the editor
        /// opens.
        /// </summary>
        public string Description
        {
            get => NotifyPropertyGet(() => Description);
            private set => NotifyPropertySet(() => Description, value);
        }

        /// <summary>
        /// Флаг, включено ли условие фильтрации в окне Базы Данных Машин
        /// </summary>
        public bool IsFilteringEnabled
        {
            get => NotifyPropertyGet(() => IsFilteringEnabled);
            set => NotifyPropertySet(() => IsFilteringEnabled, value);
        }

        public bool IsInGroupEditingMode
        {
            get => NotifyPropertyGet(() => IsInGroupEditingMode);
            set => NotifyPropertySet(() => IsInGroupEditingMode, value);
        }

        /// <summary>
        /// PrepareDataAsync sets this to false before fetching data, and to true once the fetch is
        /// done and the old lists are cleared.
        /// </summary>
        public bool IsLoadingViewModels
        {
            get => NotifyPropertyGet(() => IsLoadingViewModels);
            set => NotifyPropertySet(() => IsLoadingViewModels, value);
        }

        /// <summary>
        /// Busy flag used by most operations. Each one clears it at its end, and ReloadRecordsAsync
        /// clears it in its finally block even after a license error.
        /// </summary>
        public bool IsLoadingData
        {
            get => NotifyPropertyGet(() => IsLoadingData);
            set => NotifyPropertySet(() => IsLoadingData, value);
        }

        #region filter properties

        /// <summary>
        /// Фильтр по Номеру автомобиля
        /// </summary>
        public string LicenseFilter
        {
            get => NotifyPropertyGet(() => LicenseFilter);
            set => NotifyPropertySet(() => LicenseFilter, value);
        }

        /// <summary>
        /// Фильтр по Модели авто
        /// </summary>
        public string CarModelFilter
        {
            get => NotifyPropertyGet(() => CarModelFilter);
            set => NotifyPropertySet(() => CarModelFilter, value);
        }

        /// <summary>
        /// Фильтр по Цвету
        /// </summary>
        public string CarColorFilter
        {
            get => NotifyPropertyGet(() => CarColorFilter);
            set => NotifyPropertySet(() => CarColorFilter, value);
        }

        /// <summary>
        /// Фильтр по Имени
        /// </summary>
        public string FirstNameFilter
        {
            get => NotifyPropertyGet(() => FirstNameFilter);
            set => NotifyPropertySet(() => FirstNameFilter, value);
        }

        /// <summary>
        /// Фильтр по Группам
        /// </summary>
        public ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm> GroupsFilter
        {
            get => NotifyPropertyGet(() => GroupsFilter);
            set => NotifyPropertySet(() => GroupsFilter, value);
        }

        /// <summary>
        /// Фильтр по Фамилии
        /// </summary>
        public string SecondNameFilter
        {
            get => NotifyPropertyGet(() => SecondNameFilter);
            set => NotifyPropertySet(() => SecondNameFilter, value);
        }

        /// <summary>
        /// Фильтр по Отчеству
        /// </summary>
        public string ThirdNameFilter
        {
            get => NotifyPropertyGet(() => ThirdNameFilter);
            set => NotifyPropertySet(() => ThirdNameFilter, value);
        }

        #endregion

        /// <summary>
        /// Режим редактирования записи
        /// </summary>
        public bool IsInRecordEditingMode
        {
            get => NotifyPropertyGet(() => IsInRecordEditingMode);
            set => NotifyPropertySet(() => IsInRecordEditingMode, value);
        }

        /// <summary>
        /// Set to true when ReloadRecordsAsync catches a CarCommandLicenseException.
        /// </summary>
        public bool IsLicenseErrorDetected
        {
            get => NotifyPropertyGet(() => IsLicenseErrorDetected);
            set => NotifyPropertySet(() => IsLicenseErrorDetected, value);
        }

        public bool IsLoading
        {
            get => NotifyPropertyGet(() => IsLoading);
            set => NotifyPropertySet(() => IsLoading, value);
        }

        /// <summary>
        /// False while a reload runs. It becomes true again only if the reload finishes without
        /// throwing.
        /// </summary>
        public bool AreSavingAvailable
        {
            get => NotifyPropertyGet(() => AreSavingAvailable);
            set => NotifyPropertySet(() => AreSavingAvailable, value);
        }

        public PlateDatabaseDescription SelectedCarDatabase
        {
            get => NotifyPropertyGet(() => SelectedCarDatabase);
            set
            {
                // The value is stored first and CarDatabaseUpdated is raised after it, on every
                // assignment through this setter.
                NotifyPropertySet(() => SelectedCarDatabase, value);
                CarDatabaseUpdated?.Invoke();
            }
        }

        public IReadOnlyCollection<PlateDatabaseDescription> CarDatabases { get; }
        public CarDatabaseGroupsEditorVm GroupsEditorVm { get; }

        #region Commands

        public ICommand ExportCommand { get; }
        public ICommand ImportCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand ClearSearchFiltersCommand { get; }
        public ICommand AddNewRecordCommand { get; }
        public ICommand OpenGroupsEditorCommand { get; }
        public ICommand SaveRecordCommand { get; }
        public ICommand EditRecordCommand { get; }
        public ICommand DeleteRecordCommand { get; }
        public ICommand ExitEditModeCommand { get; }
        public ICommand OpenReportsCommand { get; }
        public ICommand UpdateCacheCommand { get; }

        #endregion

        /// <summary>
        /// async void entry point. Exceptions from loading groups are logged rather than passed to
        /// the caller.
        /// </summary>
        public async void RefreshGroups()
        {
            try
            {
                await GroupsEditorVm.LoadGroupsAsync();
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Failed to refresh group");
            }
        }

        /// <summary>
        /// Перезагрузка базы
        /// </summary>
        public async Task ReloadRecordsAsync()
        {
            try
            {
                // Filters are cleared without a refresh, because PrepareDataAsync rebuilds the
                // view right after. Only CarCommandLicenseException is caught here; other
                // exceptions reach the caller after the finally block runs.
                AreSavingAvailable = false;
                await ClearRecordsFiltersAsync(false);
                await PrepareDataAsync();
                AreSavingAvailable = true;
            }
            catch (CarCommandLicenseException e)
            {
                PlateRecognitionCommon.Logger.LogException(e, nameof(CarDatabaseVm));
                IsLicenseErrorDetected = true;
            }
            finally
            {
                IsLoadingData = false;
            }
        }

        /// <summary>
        /// Внутрення реализация OpenRecordEditorWithNewRecord
        /// </summary>
        /// <param name="plateText"></param>
        /// <returns></returns>
        public async Task OpenRecordEditorWithNewRecordAsync(string plateText)
        {
            // Marks the editor as adding a record, so SaveRecordAsync will add instead of update.
            IsLoadingData = true;
            _isNewRecord = true;

            try
            {
                var groups = await _databaseClientCache.GetGroupsAsync();
                var newRecord = new CarRecord {LicensePlateNumber = plateText};
                // The current selection is kept in _lastSelectedItem before the new record takes
                // its place.
                _lastSelectedItem = SelectedRecord;
                // The new record gets the same double-click command as loaded records. It is not
                // put into _allRecords here; SaveRecordAsync adds it on save.
                SelectedRecord =
                    new CarDatabaseRecordVm(newRecord, groups, isAlarm: false, isInCarDatabase: false)
                    {
                        DoubleClickCommand =
                            new RelayCommand(OnCarPlatesGridDoubleClick, o => _canEdit && !IsCtrlPressed)
                    };
            }
            finally
            {
                // This runs in finally, so the editor opens even if fetching groups throws. In
                // that case SelectedRecord is not replaced, _isNewRecord stays true, and the
                // exception still reaches the caller.
                IsInRecordEditingMode = true;
                Description = LocalizationStrings.AddRecordToCatalog;
                IsLoadingData = false;
            }
        }

        /// <param name="plateNumber"></param>
        public void PrepareDatabaseToEditingRecord(string plateNumber)
        {
            // Selects the record matching the plate, then opens the editor with a snapshot of it.
            // If nothing matches, SelectedRecord becomes null and OpenRecordEditor returns without
            // entering edit mode.
            _plateNumberToEdit = plateNumber;
            SelectAndEditRecord(_plateNumberToEdit);
            OpenRecordEditor(null);
            _plateNumberToEdit = string.Empty;
        }

        /// <summary>
        /// Выбрать и подсветить запись, соответствующую номеру автомобиля
        /// </summary>
        /// <param name="plateText"></param>
        public void SelectAndEditRecord(string plateText)
        {
            // When nothing is loaded, the method returns and SelectedRecord keeps its current
            // value.
            if (!_allRecords.Any())
            {
                return;
            }

            // Spaces are removed on both sides, so "A 123 BC" matches "A123BC". The match is
            // case-sensitive and the first match wins. plateText must not be null, or Replace
            // throws.
            var trimmedPlate = plateText.Replace(" ", string.Empty);
            var alreadyExistingRecord = _allRecords
                .FirstOrDefault(r => r != null && r.LicensePlateNumber.Replace(" ", string.Empty) == trimmedPlate);
            SelectedRecord = alreadyExistingRecord;
        }

        public void Dispose()
        {
            // Only subscribers of CarDatabaseModified are detached here.
            CarDatabaseModified = null;
        }


        /// <summary>
        /// Command overload. A parameter that is not a string, including null, becomes an empty
        /// plate. Exceptions are logged because this is async void.
        /// </summary>
        private async void OpenRecordEditorWithNewRecordAsync(object obj)
        {
            try
            {
                var plateText = obj as string ?? string.Empty;
                await OpenRecordEditorWithNewRecordAsync(plateText);
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Failed open record editor with new record");
            }
        }

        /// <summary>
        /// A groups change reloads the records so the group filter and record groups use the new
        /// groups. CarDatabaseModified is raised in finally, whether or not the reload succeeds.
        /// </summary>
        private async void OnGroupsUpdated()
        {
            try
            {
                await ReloadRecordsAsync();
            }
            catch (CarCommandLicenseException e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Failed to update groups");
            }
            finally
            {
                CarDatabaseModified?.Invoke();
            }
        }

        private void OpenReports(object obj)
        {
            // A parameter that is not a string gives null. Settings then stay null and reports
            // open without a plate, otherwise spaces are removed from the plate first.
            var plateText = obj as string;

            IPluginReportSettings settings = null;

            if (!string.IsNullOrEmpty(plateText))
            {
                plateText = plateText.Replace(" ", string.Empty);
                settings = new CarPluginReportSettings(plateText);
            }

            var reportId = new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9");
            _pluginToolSet.InteractionController.OpenReports(reportId, settings);
            // Opening reports also signals the owner to close this window.
            CarDatabaseClosed?.Invoke();
        }

        /// <summary>
        /// The save dialog runs before the try block. On cancel, the exporter's message is shown
        /// only if it has text; after an export it is always shown.
        /// </summary>
        private async void ExportRecordsToCsvAsync(object obj)
        {
            var exporter = new CarDatabaseExporter(_databaseClientCache);

            if (!exporter.ShowCsvSaveFileDialogSynchronously())
            {
                if (!string.IsNullOrEmpty(exporter.Msg))
                {
                    ShowInfo?.Invoke(exporter.Msg);
                }

                return;
            }

            try
            {
                await exporter.ExportAsync();
                ShowInfo?.Invoke(exporter.Msg);
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Failed to export csv ");
            }
        }

        private async void ImportRecordsFromCsvAsync(object obj)
        {
            // IsLoading is set before the dialog and cleared on both the cancel and the import
            // path. The reload runs even after a failed import, because that exception is caught
            // and logged.
            IsLoading = true;
            var importer = new CarDatabaseImporter(_databaseClientCache);

            if (!importer.ShowCsvFileImportDialogSynchronously())
            {
                if (!string.IsNullOrEmpty(importer.Msg))
                {
                    ShowInfo?.Invoke(importer.Msg);
                }

                IsLoading = false;
                return;
            }

            try
            {
                await importer.ImportAsync();
                ShowInfo?.Invoke(importer.Msg);
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Failed to import csv");
            }

            IsLoading = false;
            await ReloadRecordsAsync();
        }

        private async void FilterRecordsAsync(object obj)
        {
            try
            {
                // Filtering counts as active when any text filter has text or any group is
                // checked. IsFilteringEnabled only reports this; FilterRecords reads the filters
                // itself.
                var isFilteringEmpty = (string.IsNullOrEmpty(LicenseFilter) && string.IsNullOrEmpty(CarModelFilter) &&
                                        string.IsNullOrEmpty(CarColorFilter) && string.IsNullOrEmpty(FirstNameFilter) &&
                                        string.IsNullOrEmpty(SecondNameFilter) && string.IsNullOrEmpty(ThirdNameFilter) &&
                                        GroupsFilter.All(a => !a.IsSelected));
                IsFilteringEnabled = !isFilteringEmpty;

                IsLoadingData = true;
                await RefreshRecordsAsync();
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, @"Error while filtering autoplate records");
            }

            // Placed outside the try block, so the busy flag is cleared after a failure as well.
            IsLoadingData = false;
        }

        private async void ClearRecordsFiltersAsync(object obj)
        {
            try
            {
                await ClearRecordsFiltersAsync(true);
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, @"Error while clearing autoplates filter");
            }

            IsLoadingData = false;
        }

        /// <summary>
        /// needRefresh false is used by ReloadRecordsAsync, which rebuilds the view anyway. True
        /// re-applies the now empty filters to the current view.
        /// </summary>
        private async Task ClearRecordsFiltersAsync(bool needRefresh)
        {
            LicenseFilter = string.Empty;
            CarModelFilter = string.Empty;
            CarColorFilter = string.Empty;
            FirstNameFilter = string.Empty;
            SecondNameFilter = string.Empty;
            ThirdNameFilter = string.Empty;
            IsFilteringEnabled = false;
            foreach (var cbItem in GroupsFilter)
            {
                cbItem.IsSelected = false;
            }

            if (!needRefresh)
            {
                return;
            }

            await RefreshRecordsAsync();
        }

        /// <summary>
        /// Records and groups are fetched before anything is cleared, so the old rows stay visible
        /// during the fetch. Records is set to null before _allRecords is refilled, and a new view
        /// is then built. IsLoadingData is left true here for the caller to clear.
        /// </summary>
        private async Task PrepareDataAsync()
        {
            IsLoadingViewModels = false;
            IsLoadingData = true;
            var records = await _databaseClientCache.GetRecordsAsync();
            var groups = await _databaseClientCache.GetGroupsAsync();

            _allRecords.Clear();
            Records = null;
            GroupsFilter.Clear();
            IsLoadingViewModels = true;

            await FillAllRecordsAsync(records, groups);
            var gf = await GetGroupsFilterAsync(groups);
            GroupsFilter = gf;
            var by = await GetRecordsAsync();
            Records = by;
        }

        /// <summary>
        /// Builds the wrappers on a thread-pool thread. Each record gets the full groups list and a
        /// double-click command that works only with edit rights and Ctrl not held.
        /// </summary>
        private async Task FillAllRecordsAsync(List<CarRecord> records, List<CarGroup> groups)
        {
            await Task.Run(() =>
            {
                foreach (var item in records.Select(carRecord =>
                    new CarDatabaseRecordVm(carRecord, groups, isAlarm: false, isInCarDatabase: false)
                        {
                            DoubleClickCommand =
                                new RelayCommand(OnCarPlatesGridDoubleClick,
                                    o => _canEdit && !IsCtrlPressed)
                        }))
                {
                    _allRecords.Add(item);
                }

            });
        }

        /// <summary>
        /// Creates one unchecked checkbox item per group, with the brush color converted from the
        /// group's integer color.
        /// </summary>
        private async Task<ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm>> GetGroupsFilterAsync(List<CarGroup> groups)
        {
            var groupsFilter = new ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm>();
            await Task.Run(() =>
            {
                foreach (var item in groups)
                {
                    groupsFilter.Add(new CarGroupComboWithCheckBoxesVm(item, false,
                        BrushColorIntConverterHelper.GetColorFromInt(item.Color)));
                }
            });

            return groupsFilter;
        }

        /// <summary>
        /// Takes the default view that WPF keeps for _allRecords and sets its filter to
        /// FilterRecords.
        /// </summary>
        private async Task<ICollectionView> GetRecordsAsync()
        {
            ICollectionView recordsCollectionView = null;
            await Task.Run(() =>
            {
                recordsCollectionView = CollectionViewSource.GetDefaultView(_allRecords);
                recordsCollectionView.Filter = vi => FilterRecords((CarDatabaseRecordVm) vi);
            });

            return recordsCollectionView;
        }

        /// <summary>
        /// A record passes only if every filter passes. An empty text filter passes all records,
        /// and text filters are case-insensitive substring matches. For the plate, spaces are
        /// removed from the filter only: "a1 23" searches for "a123" in the stored plate. The group
        /// filter passes when no group is checked, or when the record belongs to at least one
        /// checked group.
        /// </summary>
        private bool FilterRecords(CarDatabaseRecordVm vi)
        {
            var fitsByLicenseFilter = string.IsNullOrEmpty(LicenseFilter) ||
                                      vi.LicensePlateNumber.ToLower().Contains(PlateNumberHelper
                                          .RemoveSpaces(LicenseFilter.ToLower()));
            var fitsByModelFilter = string.IsNullOrEmpty(CarModelFilter) ||
                                    vi.CarModel.ToLower().Contains(CarModelFilter.ToLower());
            var fitsByFirstNameFilter = string.IsNullOrEmpty(FirstNameFilter) ||
                                        vi.CarOwnerFirstName.ToLower().Contains(FirstNameFilter.ToLower());
            var fitsBySecondNameFilter = string.IsNullOrEmpty(SecondNameFilter) ||
                                         vi.CarOwnerSecondName.ToLower().Contains(SecondNameFilter.ToLower());
            var fitsByThirdNameFilter = string.IsNullOrEmpty(ThirdNameFilter) ||
                                        vi.CarOwnerThirdName.ToLower().Contains(ThirdNameFilter.ToLower());
            var fitsByColorFilter = string.IsNullOrEmpty(CarColorFilter) ||
                                    vi.CarColor.ToLower().Contains(CarColorFilter.ToLower());

            // Rebuilt for every record the view evaluates, so it always reflects the current
            // checkbox state.
            var selectedGroupsIds = GroupsFilter
                .Where(a => a.IsSelected)
                .Select(a => a.GroupVm.Id).ToList();

            var fitsByGroupsFilter = !selectedGroupsIds.Any() || vi.GetRecord().Groups.Any(carGroup => selectedGroupsIds.Contains(carGroup.Id));

            return fitsByLicenseFilter && fitsByModelFilter && fitsByFirstNameFilter && fitsBySecondNameFilter &&
                   fitsByThirdNameFilter && fitsByColorFilter && fitsByGroupsFilter;
        }

        /// <summary>
        /// Only sets the mode flag; the view reacts to it.
        /// </summary>
        private void OpenGroupsEditor(object sender)
        {
            IsInGroupEditingMode = true;
        }

        /// <summary>
        /// Удалить выбранные записи
        /// </summary>
        /// <param name="obj"></param>
        private async void DeleteSelectedRecordAsync(object obj)
        {
            // With one selected record, the prompt uses SelectedRecord's plate. With more, it uses
            // the count, so three selected rows give the "all" prompt with 3.
            var message = string.Empty;
            if (SelectedRecordList.Count == 0)
            {
                return;
            }

            if (SelectedRecordList.Count == 1)
            {
                message = string.Format(LocalizationStrings.SureRemoveCatalog, SelectedRecord.LicensePlateNumber);
            }
            else if (SelectedRecordList.Count > 1)
            {
                message = string.Format(LocalizationStrings.SureRemoveCatalogAll, SelectedRecordList.Count);
            }


            // The confirmation dialog is owned by the active window. Cancel leaves both the data
            // and the selection unchanged.
            if (!McMessageBox.ConfirmDlg(AncestorHelper.FindActiveWindow(), message))
            {
                return;
            }

            IsLoadingData = true;

            try
            {
                // Each pass removes the first selected item from the cache, then from _allRecords,
                // then from the selection, until the selection is empty. If a cache removal
                // throws, the loop stops: earlier items stay removed, the rest stay selected, and
                // no refresh or modified event follows.
                while (SelectedRecordList.Count > 0)
                {
                    var recordVm = SelectedRecordList.First();
                    var record = recordVm.GetRecord();
                    await _databaseClientCache.RemoveRecordAsync(record);
                    _allRecords.Remove(recordVm);
                    SelectedRecordList.Remove(recordVm);
                }

                await RefreshRecordsAsync();
                CarDatabaseModified?.Invoke();
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Error while deleting autoplate record");
            }
            finally
            {
                IsLoadingData = false;
            }
        }


        /// <summary>
        /// A double-click opens the editor only when exactly one row is selected.
        /// </summary>
        private void OnCarPlatesGridDoubleClick(object obj)
        {
            if (SelectedRecordList.Count == 1)
            {
                OpenRecordEditor(obj);
            }
        }

        private void OpenRecordEditor(object obj)
        {
            if (SelectedRecord == null)
            {
                return;
            }

            // Stores a copy rather than the instance, so edits to SelectedRecord in the editor can
            // be undone by CloseRecordEditor.
            _lastSelectedItem = SelectedRecord.GetCopy();

            Description = LocalizationStrings.CardEditing;
            IsInRecordEditingMode = true;
        }

        /// <summary>
        /// Copies the snapshot back into SelectedRecord. After a save, _lastSelectedItem is null
        /// and nothing is restored. CarDatabaseModified is raised every time.
        /// </summary>
        private void CloseRecordEditor(object obj)
        {
            if (_lastSelectedItem != null)
            {
                SelectedRecord.FillItemFromAnother(_lastSelectedItem);
            }

            _isNewRecord = false;
            _lastSelectedItem = null;
            IsInRecordEditingMode = false;
            CarDatabaseModified?.Invoke();
        }

        /// <summary>
        /// Проверка добавленных записей на повторение
        /// </summary>
        /// <returns></returns>
        private async Task<bool> AreThereTheSameAutoPlatesAsync()
        {
            // Exact string comparison, so spaces and case matter here, unlike in
            // SelectAndEditRecord. The edited record itself is excluded by Id.
            var result = await Task.Run(() =>
                _allRecords.Any(a => a.LicensePlateNumber == SelectedRecord.LicensePlateNumber && a.Id != SelectedRecord.Id));

            return result;
        }

        /// <summary>
        /// Обновление записи
        /// </summary>
        /// <returns></returns>
        private async Task RefreshRecordsAsync()
        {
            // Setting Records to null and back makes bindings re-read the refreshed view. If
            // Records is null because nothing is loaded, only the busy flag is set; callers clear
            // it.
            IsLoadingData = true;

            if (Records != null)
            {
                var recordsCollectionView = Records;

                Records = null;
                await Task.Run(() => { recordsCollectionView.Refresh(); });

                Records = recordsCollectionView;
            }
        }

        private async void SaveRecordAsync(object obj)
        {
            // Edit mode is left before the duplicate check. On a duplicate, the edits stay in
            // SelectedRecord and _isNewRecord keeps its value.
            IsInRecordEditingMode = false;
            IsLoadingData = true;

            var isTheSameAutoPlate = await AreThereTheSameAutoPlatesAsync();
            if (isTheSameAutoPlate)
            {
                ShowInfo?.Invoke(LocalizationStrings.ErorrTheSamePlate);
                IsLoadingData = false;
                return;
            }

            // Writes the groups chosen in the editor into the underlying record before GetRecord
            // reads it.
            SelectedRecord.UpdateGroupsInRecord();
            if (_isNewRecord)
            {
                // A new record enters the local list before the cache call, and is taken out again
                // if the call throws.
                _allRecords.Add(SelectedRecord);
            }

            var carRecord = SelectedRecord.GetRecord();

            try
            {
                if (_isNewRecord)
                {
                    await _databaseClientCache.AddRecordAsync(carRecord);
                }
                else
                {
                    await _databaseClientCache.UpdateRecordAsync(carRecord);
                }

                CarDatabaseModified?.Invoke();
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "SaveRecordAsync");
                if (_isNewRecord)
                {
                    _allRecords.Remove(SelectedRecord);
                }
            }

            // After a save, a new record is deselected; an edited record stays selected.
            if (_isNewRecord)
            {
                SelectedRecord = null;
            }

            _isNewRecord = false;
            _lastSelectedItem = null;


            try
            {
                await RefreshRecordsAsync();
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e,
                    "Error while refreshing autoplate records while saving record");
            }

            IsLoadingData = false;
        }

        private async void UpdateCacheAsync(object obj)
        {
            try
            {
                IsLoadingData = true;
                // The cache update finishes before ReloadRecordsAsync, so the reload reads what
                // the cache holds after the update.
                await _databaseClientCache.UpdateCacheAsync();
                await ReloadRecordsAsync();
                IsLoadingData = false;
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "29149970-fc91-4814-b827-656a6d54666b, cache update error");
            }
        }
    }
}
