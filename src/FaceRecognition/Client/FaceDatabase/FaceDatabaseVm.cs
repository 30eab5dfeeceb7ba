/*
 * View model for a face database screen: it loads face records from FaceDatabaseClientCache, wraps
 * each in a FaceDatabaseRecordVm, and exposes filtered and sorted lists plus modes for record
 * editing, group editing, photo search and bulk group operations. Initialize sets the sorting and
 * starts PrepareDataAsync, which rebuilds _allRecords (the full set) and Records (what the view
 * shows); after that, RefreshRecordsAsync derives Records from _allRecords through FilterRecord
 * and SortRecords. SaveRecordAsync persists the selected record when the selection moves or a mode
 * switch happens, and a failed save triggers a full reload. Cache loading notifications, group
 * editor updates and record view model events feed back into reloads and counters. UpdateRecords
 * and OnGroupsUpdatedAsync cancel and replace the shared CancellationTokenSource before reloading,
 * so an earlier PrepareDataAsync stops at its next cancellation check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Gardalor;
using Gardalor.GUI;
using FaceRecognition.Client.Common;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Events;
using GUISDK.Controls;
using GUISDK.GuiEngine;
using GUISDK.Helpers;
using Localization.Strings;
using CacheLoadingChangedEventArgs = PlateRecognition.Client.Common.CacheLoadingChangedEventArgs;
using Strings = Localization.Strings;

namespace FaceRecognition.Client.FaceDatabase
{
	/// <summary>
	/// Реализация представления плагина для работы с распознаванием лиц в базе данных
	/// </summary>
	internal class FaceDatabaseVm : BaseViewModel, IDisposable
	{
		#region Public properties

		/// <summary>
		/// Rebuilt on every PrepareDataAsync from the cache's groups; the bulk include and exclude
		/// operations read its SelectedGroupIds.
		/// </summary>
		public FaceGroupsSelectionPanelVm FaceGroupsSelectionPanelVm
		{
			get => NotifyPropertyGet(() => FaceGroupsSelectionPanelVm);
			set => NotifyPropertySet(() => FaceGroupsSelectionPanelVm, value);
		}

		/// <summary>
		/// Set to true when a FaceCommandLicenseException is caught while loading data or creating
		/// a new record; this class never sets it back to false.
		/// </summary>
		public bool IsLicenseErrorDetected
		{
			get => NotifyPropertyGet(() => IsLicenseErrorDetected);
			set => NotifyPropertySet(() => IsLicenseErrorDetected, value);
		}

		/// <summary>
		/// The setter also manages event subscriptions and saving, so assigning it is not a plain
		/// property change.
		/// </summary>
		public FaceDatabaseRecordVm SelectedRecord
		{
			get => NotifyPropertyGet(() => SelectedRecord);
			set
			{
				// In group operations mode, selection is expressed through each record's
				// IsSelected flag, so every assignment, including null, is dropped here.
				if (IsGroupOperationsMode)
					return;

				// This runs before the equality check, so reassigning the record that is already
				// selected still hides the search panel.
				if (value != null)
					IsSearchPanelVisible = false;

				if (SelectedRecord == value)
					return;

				// Deletion and duplicate search handlers are moved from the old record to the new
				// one, so only the current selection can raise them.
				if (SelectedRecord != null)
				{
					SelectedRecord.RecordDeleting -= DeleteSelectedRecord;
					SelectedRecord.PhotoDuplicatesFinding -= FindPhotoDuplicatesAsync;
					// A save is queued on the dispatcher only when one record replaces another;
					// clearing the selection to null does not save.
					if (value != null)
						Invoking.BeginInvokeIfRequired(async () => await SaveRecordAsync());
				}

				NotifyPropertySet(() => SelectedRecord, value);

				// When the selection becomes null there is nothing to subscribe to.
				if (SelectedRecord == null)
					return;
				SelectedRecord.RecordDeleting += DeleteSelectedRecord;
				SelectedRecord.PhotoDuplicatesFinding += FindPhotoDuplicatesAsync;
			}
		}

		public bool IsDatabaseAvailableForAdding
		{
			get => NotifyPropertyGet(() => IsDatabaseAvailableForAdding);
			private set => NotifyPropertySet(() => IsDatabaseAvailableForAdding, value);
		}

		public bool IsCompleteEmbeddingsUpdateAvailable
		{
			get => NotifyPropertyGet(() => IsCompleteEmbeddingsUpdateAvailable);
			private set => NotifyPropertySet(() => IsCompleteEmbeddingsUpdateAvailable, value);
		}

		public bool CanAccessForEditingDataBase
		{
			get => NotifyPropertyGet(() => CanAccessForEditingDataBase);
			private set => NotifyPropertySet(() => CanAccessForEditingDataBase, value);
		}

		public ObservableCollection<FaceDatabaseRecordVm> Records
		{
			get => NotifyPropertyGet(() => Records);
			private set => NotifyPropertySet(() => Records, value);
		}

		public string Description
		{
			get => NotifyPropertyGet(() => Description);
			private set => NotifyPropertySet(() => Description, value);
		}

		public bool IsSearchPanelVisible
		{
			get => NotifyPropertyGet(() => IsSearchPanelVisible);
			set => NotifyPropertySet(() => IsSearchPanelVisible, value);
		}

		public bool IsInGroupEditingMode
		{
			get => NotifyPropertyGet(() => IsInGroupEditingMode);
			set => NotifyPropertySet(() => IsInGroupEditingMode, value);
		}

		public bool IsInRecordEditingMode
		{
			get => NotifyPropertyGet(() => IsInRecordEditingMode);
			set => NotifyPropertySet(() => IsInRecordEditingMode, value);
		}

		public bool IsInFilteringRecordsMode
		{
			get => NotifyPropertyGet(() => IsInFilteringRecordsMode);
			set => NotifyPropertySet(() => IsInFilteringRecordsMode, value);
		}

		public bool AreFiltersApplied
		{
			get => NotifyPropertyGet(() => AreFiltersApplied);
			set => NotifyPropertySet(() => AreFiltersApplied, value);
		}

		public bool IsFilterResultEmpty
		{
			get => NotifyPropertyGet(() => IsFilterResultEmpty);
			set => NotifyPropertySet(() => IsFilterResultEmpty, value);
		}

		public BitmapFrame FacePhotoToAdd
		{
			get => NotifyPropertyGet(() => FacePhotoToAdd);
			set => NotifyPropertySet(() => FacePhotoToAdd, value);
		}

		public FaceDetectedNotifyEvent EventToAddForm
		{
			get => NotifyPropertyGet(() => EventToAddForm);
			set => NotifyPropertySet(() => EventToAddForm, value);
		}

		public bool IsLoadingData
		{
			get => NotifyPropertyGet(() => IsLoadingData);
			set => NotifyPropertySet(() => IsLoadingData, value);
		}

		public bool IsLoadingViewModels
		{
			get => NotifyPropertyGet(() => IsLoadingViewModels);
			set => NotifyPropertySet(() => IsLoadingViewModels, value);
		}

		/// <summary>
		/// A new value re-runs RefreshRecordsAsync with the current filters; assigning the same
		/// value does not refresh.
		/// </summary>
		public SortingType CurrentSortingType
		{
			get => NotifyPropertyGet(() => CurrentSortingType);
			set
			{
				if (CurrentSortingType == value)
					return;

				NotifyPropertySet(() => CurrentSortingType, value);
				RefreshRecordsAsync();
			}
		}

		public bool NeedSelectSortingType
		{
			get => NotifyPropertyGet(() => NeedSelectSortingType);
			set => NotifyPropertySet(() => NeedSelectSortingType, value);
		}

		/// <summary>
		/// Every assignment recomputes IsDatabaseAvailableForAdding, which drives
		/// AddNewRecordCommand; PrepareDataAsync also assigns it from its background loop after
		/// each chunk.
		/// </summary>
		public int RecordsCount
		{
			get => NotifyPropertyGet(() => RecordsCount);
			set
			{
				NotifyPropertySet(() => RecordsCount, value);
				// Example: for the light analyst with 500 records, IsNotEnoughLicenses is true, so
				// adding is unavailable even with editing access.
				IsDatabaseAvailableForAdding = !IsNotEnoughLicenses() && CanAccessForEditingDataBase;
			}
		}

		/// <summary>
		/// Incremented and decremented by record events and overwritten with the cache's count
		/// after loads, saves and deletions.
		/// </summary>
		public int RecordsWithUnrecognizedFacesCount
		{
			get => NotifyPropertyGet(() => RecordsWithUnrecognizedFacesCount);
			set
			{
				NotifyPropertySet(() => RecordsWithUnrecognizedFacesCount, value);
				// The info banner follows the count, so it reappears on the next assignment of a
				// non-zero value even after CloseUnrecognizedRecordsInfo hid it.
				NeedShowUnrecognizedRecordsInfo = RecordsWithUnrecognizedFacesCount != 0;
			}
		}

		public bool NeedShowUnrecognizedRecordsInfo
		{
			get => NotifyPropertyGet(() => NeedShowUnrecognizedRecordsInfo);
			set => NotifyPropertySet(() => NeedShowUnrecognizedRecordsInfo, value);
		}

		public int TotalRecordsCount
		{
			get => NotifyPropertyGet(() => TotalRecordsCount);
			set => NotifyPropertySet(() => TotalRecordsCount, value);
		}

		public bool CanUseReports => _pluginToolSet.CanUseReports;

		public bool NeedToUpdateCompleteIndices
		{
			get => NotifyPropertyGet(() => NeedToUpdateCompleteIndices);
			set => NotifyPropertySet(() => NeedToUpdateCompleteIndices, value);
		}

		/// <summary>
		/// Assigning through this setter raises FaceDatabaseUpdated; the constructor calls
		/// NotifyPropertySet directly, so the initial value raises nothing.
		/// </summary>
		public FaceDatabaseDescription SelectedFaceDatabase
		{
			get => NotifyPropertyGet(() => SelectedFaceDatabase);
			set
			{
				NotifyPropertySet(() => SelectedFaceDatabase, value);
				FaceDatabaseUpdated?.Invoke();
			}
		}

		public IReadOnlyCollection<FaceDatabaseDescription> FaceDatabases { get; }

		// Включен ли режим групповых операций
		public bool IsGroupOperationsMode
		{
			get => NotifyPropertyGet(() => IsGroupOperationsMode);
			// Only entering the mode raises GroupOperationsModeActivated;
			// GroupOperationsModeDeactivated is raised separately, by DeleteSelectedRecordsAsync
			// when the database becomes empty.
			set
			{
				NotifyPropertySet(() => IsGroupOperationsMode, value);
				if (value)
					GroupOperationsModeActivated?.Invoke();
			}
		}

		// Сколько записей выбрано
		public int SelectedRecordsCount
		{
			get => NotifyPropertyGet(() => SelectedRecordsCount);
			set => NotifyPropertySet(() => SelectedRecordsCount, value);
		}

		// Фильтры записей
		public FaceDatabaseFiltersVm FiltersVm
		{
			get => NotifyPropertyGet(() => FiltersVm);
			set => NotifyPropertySet(() => FiltersVm, value);
		}

		public bool IsGroupExclusionMode
		{
			get => NotifyPropertyGet(() => IsGroupExclusionMode);
			// Only true raises GroupExclusionModeActivated; GoToGroupOperationsMode resets both
			// inclusion and exclusion to false.
			set
			{
				NotifyPropertySet(() => IsGroupExclusionMode, value);
				if (value)
					GroupExclusionModeActivated?.Invoke();
			}
		}

		public bool IsGroupInclusionMode
		{
			get => NotifyPropertyGet(() => IsGroupInclusionMode);
			set
			{
				NotifyPropertySet(() => IsGroupInclusionMode, value);
				if (value)
					GroupInclusionModeActivated?.Invoke();
			}
		}

		/// <summary>
		/// True for any analyst id other than the light one, including ids that match neither the
		/// light nor the complete analyst.
		/// </summary>
		public bool IsCompleteAnalyst => _faceAnalystId != ClientFaceUtils.LightAnalystId;

		public FaceDatabaseGroupEditorVm GroupEditorVm => _groupEditorVm;

		#endregion Public properties

		#region Commands

		public ICommand FilterRecordsCommand { get; }
		public ICommand ShowAllRecordsCommand { get; }
		public ICommand AddNewRecordCommand { get; }
		public ICommand SelectSortingRecordsTypeCommand { get; }
		public ICommand OpenGroupsEditorCommand { get; }
		public ICommand GoToGroupOperationsModeCommand { get; }
		public ICommand GoBackToGroupOperationsModeCommand { get; }
		public ICommand SaveRecordCommand { get; }
		public ICommand DeleteRecordCommand { get; }
		public ICommand BuildReportForSelectedRecordCommand { get; }
		public ICommand FindRecordInArchiveCommand { get; }
		public ICommand SelectRecordForUpdateCommand { get; }
		public ICommand UpdateRecordsCommand { get; }
		public ICommand ShowHideSearchPanelCommand { get; }
		public ICommand ShowUnrecognizedRecordsCommand { get; }
		public ICommand CloseUnrecognizedRecordsInfoCommand { get; }
		public ICommand SelectAllRecordsCommand { get; }
		public ICommand UnselectAllRecordsCommand { get; }
		public ICommand DeleteSelectedRecordsCommand { get; }
		public ICommand GoToGroupInclusionModeCommand { get; }
		public ICommand GoToGroupExclusionModeCommand { get; }
		public ICommand IncludeInGroupsCommand { get; }
		public ICommand ExcludeFromGroupsCommand { get; }

		#endregion Commands

		public event Action RecordsLoaded;
		public event Action FaceDatabaseModified;
		public event Action FaceDatabaseClosed;
		public event Action FaceDatabaseUpdated;
		public event Action FaceDatabaseOnSelectedRecordOpened;
		public event Action<string> ShowErrorInfo;
		public event Action GroupOperationsModeActivated;
		public event Action GroupOperationsModeDeactivated;
		public event Action GroupInclusionModeActivated;
		public event Action GroupExclusionModeActivated;

		/// <summary>
		/// Serves both as the record limit for the light analyst and as the chunk size in
		/// PrepareDataAsync.
		/// </summary>
		private const int MaxLicenseLight = 500;
		/// <summary>
		/// Either MaxLicenseLight or -1; IsNotEnoughLicenses treats a non-positive value as no
		/// limit.
		/// </summary>
		private int _maxRecordsCount;
		/// <summary>
		/// Filled by FilterRecordsAsync only when a search photo is loaded, and read by
		/// FilterRecord only under that same condition.
		/// </summary>
		private HashSet<Guid> _recordIdsFoundByPhoto;
		/// <summary>
		/// The full unfiltered set of record view models; Records holds the filtered and sorted
		/// selection of the same instances shown to the view.
		/// </summary>
		private ObservableCollection<FaceDatabaseRecordVm> _allRecords;
		private readonly IPluginClientToolSet _pluginToolSet;
		private readonly Guid _faceAnalystId;
		/// <summary>
		/// Set by OpenRecordEditorWithNewRecordAsync; in that case SaveRecordAsync only adds the
		/// view model to _allRecords, and it clears the flag after a successful save.
		/// </summary>
		private bool _isNewRecord;
		private readonly FaceDatabaseClientCache _faceDatabaseCache;
		private readonly FaceDatabaseGroupEditorVm _groupEditorVm;
		/// <summary>
		/// Id-to-record map loaded from the cache; SaveRecordAsync checks whether a key is present
		/// to choose between adding and updating a record in the cache.
		/// </summary>
		private Dictionary<Guid, FaceRecord> _records;
		/// <summary>
		/// Id waiting to be opened by SelectAndEditRecord; Guid.Empty means nothing is pending.
		/// </summary>
		private Guid _recordIdToEdit;
		/// <summary>
		/// Photo and event waiting to be attached to a record chosen by the user;
		/// SetPhotoForAddingForSelectedRecord clears both once they are consumed.
		/// </summary>
		private BitmapFrame _frameToAdding;
		private FaceDetectedNotifyEvent _eventToAdding;
		/// <summary>
		/// Replaced, never reused, after each Cancel, because a cancelled source cannot be reset.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource;

		/// <summary>
		/// Subscribes to cache and group editor events and sets up commands, but loads no records;
		/// Initialize starts the first load.
		/// </summary>
		public FaceDatabaseVm(
			FaceDatabaseClientCache faceDatabaseCache,
			IPluginClientToolSet pluginToolSet,
			Guid faceAnalystId,
			IWindowPresenter windowPresenter)
		{
			_pluginToolSet = pluginToolSet;
			_faceAnalystId = faceAnalystId;
			_faceDatabaseCache = faceDatabaseCache;
			_faceDatabaseCache.IsCacheLoadingChanged += NotifyCacheLoadingChangedAsync;
			_cancellationTokenSource = new CancellationTokenSource();
			_groupEditorVm = new FaceDatabaseGroupEditorVm(faceDatabaseCache);
			_groupEditorVm.GroupsUpdated += OnGroupsUpdatedAsync;
			_groupEditorVm.ShowErrorInfo += s => ShowErrorInfo?.Invoke(s);

			// For analyst ids that match neither constant, the description stays empty.
			Description = "";
			if (_faceAnalystId == ClientFaceUtils.LightAnalystId)
				Description = Strings.FaceRecognitionPlugin.Catalog.DataBaseLight;
			else if (_faceAnalystId == ClientFaceUtils.CompleteAnalystId)
				Description = Strings.FaceRecognitionPlugin.Catalog.DataBaseComplete;

			// Read once; editing access is not re-evaluated for the lifetime of this view model.
			CanAccessForEditingDataBase = pluginToolSet.CanAccessEditingAnalystPluginsInClient;

			FilterRecordsCommand = new RelayCommand(FilterRecordsAsync);
			ShowAllRecordsCommand = new RelayCommand(ShowAllRecordsAsync);
			// Until the first RecordsCount assignment in PrepareDataAsync,
			// IsDatabaseAvailableForAdding keeps its default, so adding stays disabled while the
			// first load runs.
			AddNewRecordCommand = new RelayCommand(AddNewRecord, o => IsDatabaseAvailableForAdding);
			SelectSortingRecordsTypeCommand = new RelayCommand(SelectSortingType);
			SaveRecordCommand = new RelayCommand(SaveRecordAsync, o => CanAccessForEditingDataBase);
			DeleteRecordCommand = new RelayCommand(DeleteSelectedRecordAsync, o => CanAccessForEditingDataBase);
			OpenGroupsEditorCommand = new RelayCommand(OpenGroupsEditor, o => CanAccessForEditingDataBase);
			GoToGroupOperationsModeCommand = new RelayCommand(GoToGroupOperationsModeAsync);
			GoBackToGroupOperationsModeCommand = new RelayCommand(GoBackToGroupOperationsModeAsync);
			BuildReportForSelectedRecordCommand = new RelayCommand(BuildReportForSelectedRecord);
			FindRecordInArchiveCommand = new RelayCommand(FindRecordInArchiveAsync);
			SelectRecordForUpdateCommand = new RelayCommand(SelectRecordForUpdate);
			UpdateRecordsCommand = new RelayCommand(UpdateRecords);
			ShowHideSearchPanelCommand = new RelayCommand(ShowHideSearchPanel);
			ShowUnrecognizedRecordsCommand = new RelayCommand(ShowUnrecognizedRecordsAsync);
			CloseUnrecognizedRecordsInfoCommand = new RelayCommand(CloseUnrecognizedRecordsInfo);
			SelectAllRecordsCommand = new RelayCommand(SelectAllRecordsAsync);
			UnselectAllRecordsCommand = new RelayCommand(UnselectAllRecordsAsync);
			GoToGroupExclusionModeCommand = new RelayCommand(o => GoToGroupExclusionModeAsync());
			GoToGroupInclusionModeCommand = new RelayCommand(o => GoToGroupInclusionModeAsync());
			ExcludeFromGroupsCommand = new RelayCommand(o => ExcludeFromGroupsAsync());
			IncludeInGroupsCommand = new RelayCommand(o => IncludeInGroupsAsync());
			DeleteSelectedRecordsCommand = new RelayCommand(DeleteSelectedRecordsAsync);

			IsCompleteEmbeddingsUpdateAvailable = true;
			_allRecords = new ObservableCollection<FaceDatabaseRecordVm>();
			
			FiltersVm = new FaceDatabaseFiltersVm(faceDatabaseCache, windowPresenter);
			var facedDatabaseDescriptionProvider = new FaceDatabaseDescriptionProvider(pluginToolSet);
			FaceDatabases = new ObservableCollection<FaceDatabaseDescription>();
			FaceDatabases = facedDatabaseDescriptionProvider.GetAllDescriptions(_faceAnalystId);
			// Bypasses the SelectedFaceDatabase setter so that construction does not raise
			// FaceDatabaseUpdated.
			NotifyPropertySet(() => SelectedFaceDatabase, faceDatabaseCache.FaceDatabaseDescription);
			// Runs before any RecordsCount assignment, so the first IsNotEnoughLicenses check
			// already sees the right limit.
			SetMaxRecordsCount();
		}

		/// <summary>
		/// Restores the group operations layout, then clears every filter and refilters, so the
		/// full list is shown again.
		/// </summary>
		public async Task GoBackToGroupOperationsModeAsync()
		{
			GoToGroupOperationsMode();
			await ShowAllRecordsAsync();
		}
		/// <summary>
		/// Async void event handler: exceptions are caught and logged here because nothing awaits
		/// this method.
		/// </summary>
		public async void NotifyCacheLoadingChangedAsync(object sender, CacheLoadingChangedEventArgs args)
		{
			try
			{
				await OnCacheLoadingAsync(args.IsCacheLoading, args.CacheLoadingCompleted);
			}
			catch(Exception ex)
			{
				LogManager.LogException(ex, "Ошибка при загрузке кеша. {C83E70E3-9828-408F-8791-17E53DD80071}");
			}
		}

		/// <summary>
		/// PrepareDataAsync is not awaited, so record editing mode is switched on while loading
		/// continues; the sorting assignment also refreshes the still-empty list if the value
		/// changes.
		/// </summary>
		public void Initialize()
		{
			CurrentSortingType = SortingType.NewRecordsFirst;
			PrepareDataAsync(_cancellationTokenSource.Token);
			IsInRecordEditingMode = true;
		}

		/// <summary>
		/// Saves the current record first, then cancels any running load and reloads with a cache
		/// update. On success PrepareDataAsync's finally clears IsLoadingData; the catch clears it
		/// only on failure.
		/// </summary>
		public async void UpdateRecords(object o)
		{
			try
			{
				IsLoadingData = true;
				await SaveRecordAsync();
				_cancellationTokenSource.Cancel();
				_cancellationTokenSource = new CancellationTokenSource();
				await ReloadRecordsAsync();
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Failed to update records");
				IsLoadingData = false;
			}
		}

		/// <summary>
		/// The token is read at call time, so a later Cancel and replacement of the source stops
		/// this run at its next check.
		/// </summary>
		public async Task ReloadRecordsAsync()
		{
			await PrepareDataAsync(_cancellationTokenSource.Token, needUpdateCache: true);
			FaceDatabaseModified?.Invoke();
			// Любые изменения в базе фейсов должны сбрасывать фильтры для корректности отображения записей
			await ShowAllRecordsAsync();
		}

		/// <summary>
		/// With no displayed records the photo is discarded after a warning; otherwise the screen
		/// enters filtering mode so the user picks a record, and SelectRecordForUpdate attaches the
		/// photo.
		/// </summary>
		public void PreparePhotoForAddingForSelectedRecord(BitmapFrame frame, FaceDetectedNotifyEvent faceEvent)
		{
			if (!Records.Any())
			{
				McMessageBox.Show(
					AncestorHelper.FindActiveWindow(),
					Strings.FaceRecognitionPlugin.Catalog.RecordsAreEmpty,
					Strings.GUI.GUIcommon.InformationTitle,
					McMessageBoxButton.OK,
					MessageBoxType.Warning);

				return;
			}

			_frameToAdding = frame;
			_eventToAdding = faceEvent;
			SetPhotoForAddingForSelectedRecord();
		}

		/// <summary>
		/// If _allRecords is still empty, SelectAndEditRecord returns early and leaves the id
		/// stored.
		/// </summary>
		public void PrepareDatabaseToEditingRecord(Guid recordId)
		{
			_recordIdToEdit = recordId;
			SelectAndEditRecord();
		}

		/// <summary>
		/// Builds an unsaved view model for a new record and makes it the selection. An empty
		/// faceId gets a fresh Guid. The finally block always marks the record as new and saves it,
		/// and that save adds it to _allRecords.
		/// </summary>
		public async void OpenRecordEditorWithNewRecordAsync(Guid faceId, BitmapFrame frame, FaceDetectedNotifyEvent faceEvent)
		{
			if (IsNotEnoughLicenses())
			{
				McMessageBox.Show(AncestorHelper.FindActiveWindow(), Strings.FaceRecognitionPlugin.LicenseCountExceed,
					Strings.GUI.GUIcommon.ErrorTitle, McMessageBoxButton.OK, MessageBoxType.Warning);
				return;
			}

			IsLoadingData = true;
			try
			{
				var groups = await _faceDatabaseCache.GetGroupsAsync();
				var recordVm = new FaceDatabaseRecordVm(
					_faceDatabaseCache,
					new FaceRecord { Id = faceId == Guid.Empty ? Guid.NewGuid() : faceId },
					groups,
					SaveRecordCommand)
				{
					OpenGroupsEditorCommand = new RelayCommand(OpenGroupsEditor),
				};
				// Moves the deletion and duplicate search handlers to the new view model and, if
				// another record was selected, queues a save.
				SelectedRecord = recordVm;
				SelectedRecord.SelectedRecordChanged += OnSelectedRecordChangedAsync;
				// Handlers for unrecognized photos are attached only when a frame is supplied.
				if (frame != null)
				{
					SelectedRecord.AddFacePhotoFromFrame(frame, faceEvent);
					SelectedRecord.UnrecognizedPhotoAdding += UnrecognizedFacesAdded;
					SelectedRecord.UnrecognizedPhotoDeleting += UnrecognizedFacesDeleted;
				}
			}
			catch (FaceCommandLicenseException ex)
			{
				LogManager.LogException(ex, nameof(FaceDatabaseVm));
				IsLicenseErrorDetected = true;
			}
			finally
			{
				// _isNewRecord must be set before SaveRecordAsync so that the save takes the
				// new-record branch.
				_isNewRecord = true;
				IsInRecordEditingMode = true;
				SelectedRecord.IsEditingMode = false;
				IsLoadingData = false;
				await SaveRecordAsync();
			}
		}

		/// <summary>
		/// Unsubscribes the selected record's duplicate handler, drops all FaceDatabaseModified
		/// subscribers and disposes each view model in _allRecords.
		/// </summary>
		public void Dispose()
		{
			if (SelectedRecord != null)
				SelectedRecord.PhotoDuplicatesFinding -= FindPhotoDuplicatesAsync;
			FaceDatabaseModified = null;
			DisposeRecords();
		}

		/// <summary>
		/// Keeps an existing selection, and skips selecting when the last filter produced nothing.
		/// </summary>
		public void SelectFirstRecordIfNeeded()
		{
			if (SelectedRecord != null || IsFilterResultEmpty)
				return;

			// Takes the first record in display order, so with NewRecordsFirst the newest record
			// is selected.
			SelectedRecord = Records.FirstOrDefault();

			if (SelectedRecord == null || SelectedRecord.SelectedItem == null)
				return;

			// Copies the selected item's photo state into the face selector so the view shows the
			// matching state.
			SelectedRecord.FaceSelectorVm.PhotoState = SelectedRecord.SelectedItem.PhotoState;
		}

		/// <summary>
		/// Photo search wraps SearchIndex in a one-element list of FaceCompressedIndex and asks the
		/// cache for record ids that match within the threshold.
		/// </summary>
		public async Task FilterRecordsAsync()
		{
			if (FiltersVm.IsFacePhotoLoaded)
			{
				var photoCompressedIndices = new List<byte[]> { FiltersVm.SearchIndex }.Select(i => new FaceCompressedIndex(i, 1)).ToList();
				_recordIdsFoundByPhoto = await _faceDatabaseCache.FindSimilarRecordsAsync(photoCompressedIndices, FiltersVm.UnknownFaceThreshold);
			}

			// RefreshRecordsAsync is async void and is not awaited, so AreFiltersApplied is set,
			// and this method returns, before the filtered list replaces Records.
			RefreshRecordsAsync();
			AreFiltersApplied = FiltersVm.AreFiltersApplied;
		}
		
		/// <summary>
		/// Saves group changes, then returns to the filtered results if filters were active, or
		/// otherwise to record editing with a first-record selection.
		/// </summary>
		public async Task CloseGroupsEditorAsync()
		{
			await GroupEditorVm.SaveGroupAsync();
			IsInGroupEditingMode = false;
			if (AreFiltersApplied)
			{
				SelectedRecord = null;
				IsSearchPanelVisible = true;
			}
			else
			{
				IsInRecordEditingMode = true;
				SelectFirstRecordIfNeeded();
			}
		}
		
		/// <summary>
		/// Leaving the mode also clears IsSelected on every record and resets SelectedRecordsCount
		/// to zero.
		/// </summary>
		public async Task CloseGroupOperationsModeAsync()
		{
			IsGroupOperationsMode = false;
			// Очищаем сохраненные значения выбранных записей
			await ChangeSelectedRecordsAsync(false);
		}

		/// <summary>
		/// Command wrapper: async void, so failures are logged here instead of propagating.
		/// </summary>
		private async void FilterRecordsAsync(object obj)
		{
			try
			{
				await FilterRecordsAsync();
				IsSearchPanelVisible = true;
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Error while filtering records {44900358-5189-42E8-9C75-21AD8FDB478B}");
			}
		}

		/// <summary>
		/// Turns on the unrecognized filter on top of whatever other filters are already set, then
		/// refilters and shows the search panel.
		/// </summary>
		private async void ShowUnrecognizedRecordsAsync(object obj)
		{
			try
			{
				FiltersVm.IsUnrecognizedFilterApplied = true;
				await FilterRecordsAsync();
				IsSearchPanelVisible = true;
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Error while showing unrecognized records {764F0808-286A-494D-B608-D63CB50C7F0F}");
			}
		}

		private void CloseUnrecognizedRecordsInfo(object obj)
		{
			NeedShowUnrecognizedRecordsInfo = false;
		}

		private async void SelectAllRecordsAsync(object obj)
		{
			try
			{
				await ChangeSelectedRecordsAsync(true);
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Error while selecting records {2D06DF3F-B233-4A66-A7B6-BE26593DA561}");
			}
		}

		private async void UnselectAllRecordsAsync(object obj = null)
		{
			try
			{
				await ChangeSelectedRecordsAsync(false);
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Error while unselecting records {4A24D04A-5A8E-4767-AB33-F8708515426C}");
			}
		}

		/// <summary>
		/// Sets the flag on every record in _allRecords, not only on the displayed ones, on the
		/// thread pool, then recounts.
		/// </summary>
		private async Task ChangeSelectedRecordsAsync(bool isSelected)
		{
			await Task.Run(() =>
			{
				foreach (var faceRecordsVm in _allRecords)
				{
					faceRecordsVm.IsSelected = isSelected;
				}
			});
			await CountSelectedRecordsAsync();
		}

		/// <summary>
		/// Raised when the group editor changes groups: cancels any running load and reloads with a
		/// cache update, since records carry group data.
		/// </summary>
		private async void OnGroupsUpdatedAsync()
		{
			try
			{
				_cancellationTokenSource.Cancel();
				_cancellationTokenSource = new CancellationTokenSource();
				await ReloadRecordsAsync();
				FaceDatabaseModified?.Invoke();
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Ошибка при обновлении списка групп. {C83E70E3-9828-408F-8791-17E53DD80071}");
			}
		}

		/// <summary>
		/// Consumes the pending frame and event: it publishes them to the view, enters filtering
		/// mode and clears the selection so the user can pick the target record.
		/// </summary>
		private void SetPhotoForAddingForSelectedRecord()
		{
			if (_frameToAdding == null)
				return;

			FacePhotoToAdd = _frameToAdding;
			EventToAddForm = _eventToAdding;
			IsInFilteringRecordsMode = true;
			SelectedRecord = null;
			IsSearchPanelVisible = true;
			_frameToAdding = null;
			_eventToAdding = null;
		}

		/// <summary>
		/// If no record has the stored id, SelectedRecord becomes null and OpenRecordEditor falls
		/// back to the first displayed record.
		/// </summary>
		private void SelectAndEditRecord()
		{
			if (_recordIdToEdit == Guid.Empty)
				return;

			if (!_allRecords.Any())
				return;

			SelectedRecord = _allRecords.FirstOrDefault(a => a != null && a.Id == _recordIdToEdit);
			OpenRecordEditor();

			// The pending id is cleared after each attempt, so a later load does not reopen it.
			_recordIdToEdit = Guid.Empty;
		}

		/// <summary>
		/// Mirrors the cache's loading flag and reloads only once loading has finished; the token
		/// is not cancelled first.
		/// </summary>
		private async Task OnCacheLoadingAsync(bool isLoadingCache, bool cacheLoadingCompleted)
		{
			IsLoadingData = isLoadingCache;
			if (cacheLoadingCompleted)
				await ReloadRecordsAsync();
		}

		private Task DisposeRecordsAsync()
		{
			return Task.Run(() => DisposeRecords());
		}

		/// <summary>
		/// Removes the four handlers PrepareDataAsync attaches to each record, so disposed view
		/// models no longer raise selection or counter changes here.
		/// </summary>
		private void DisposeRecords()
		{
			foreach (var faceDatabaseRecordVm in _allRecords)
			{
				faceDatabaseRecordVm.SelectedRecordChanged -= OnSelectedRecordChangedAsync;
				faceDatabaseRecordVm.GroupsAttachStatusChanged -= OnGroupsAttachStatusChanged;
				faceDatabaseRecordVm.UnrecognizedPhotoAdding -= UnrecognizedFacesAdded;
				faceDatabaseRecordVm.UnrecognizedPhotoDeleting -= UnrecognizedFacesDeleted;
				faceDatabaseRecordVm.Dispose();
			}
		}

		private void SetMaxRecordsCount()
		{
			if (_faceAnalystId == ClientFaceUtils.LightAnalystId)
				_maxRecordsCount = MaxLicenseLight;
			else
				_maxRecordsCount = -1;
		}

		/// <summary>
		/// Example: light analyst with 499 records gives false and with 500 gives true; with -1, as
		/// for other analysts, the second condition makes it always false.
		/// </summary>
		private bool IsNotEnoughLicenses()
		{
			return RecordsCount >= _maxRecordsCount && _maxRecordsCount > 0;
		}

		/// <summary>
		/// obj is expected to be a boxed Guid of the record; any other value opens the reports with
		/// Guid.Empty. FaceDatabaseClosed follows the report request.
		/// </summary>
		private void BuildReportForSelectedRecord(object obj)
		{
			var reportsSettings = new Report.FacePluginReportSettings(obj as Guid? ?? Guid.Empty);
			_pluginToolSet.InteractionController.OpenReports(_faceAnalystId, reportsSettings);
			FaceDatabaseClosed?.Invoke();
		}

		/// <summary>
		/// FaceDatabaseClosed is raised in finally, so it fires whether or not opening the reports
		/// failed.
		/// </summary>
		private void FindRecordInArchiveAsync(object obj)
		{
			try
			{
				var reportsSettings = new Report.FacePluginReportSettings(obj as Guid? ?? Guid.Empty);
				_pluginToolSet.InteractionController.OpenReports(_faceAnalystId, reportsSettings);
			}
			catch (OperationCanceledException)
			{
				// Игнорируем отмену задач
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "FaceDatabaseVm {23100154-F703-46AE-A1DF-33666D4BB377}");
			}
			finally
			{
				FaceDatabaseClosed?.Invoke();
			}
		}

		private async Task ShowAllRecordsAsync()
		{
			ClearRecordsFilters();
			await FilterRecordsAsync();
		}

		private async void ShowAllRecordsAsync(object o)
		{
			try
			{
				await ShowAllRecordsAsync();
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Ошибка при попытке показать все записи. {C83E70E3-9828-408F-8791-17E53DD80071}");
			}
		}

		/// <summary>
		/// Resets the filter view model and both flags; it does not refilter by itself, so callers
		/// follow it with FilterRecordsAsync.
		/// </summary>
		private void ClearRecordsFilters()
		{
			FiltersVm.ClearFilters();
			IsFilterResultEmpty = false;
			AreFiltersApplied = false;
		}

		/// <summary>
		/// Only asks the view to show the sorting choice; RefreshRecordsAsync clears the flag when
		/// the sorting changes.
		/// </summary>
		private void SelectSortingType(object obj)
		{
			NeedSelectSortingType = true;
		}

		/// <summary>
		/// Full reload: rebuilds the groups, filters and record view models from the cache and
		/// publishes a sorted, unfiltered Records. Cancellation and errors end the load early, but
		/// the finally block always restores the loading flags and raises RecordsLoaded.
		/// </summary>
		private async Task PrepareDataAsync(CancellationToken cancellationToken, bool needUpdateCache = false)
		{
			try
			{
				// The old view models are unsubscribed and disposed before the collections are
				// replaced, and Records briefly holds an empty list so the view has nothing
				// clickable during the load.
				IsLoadingViewModels = false;
				IsLoadingData = true;
				// Отписываемся от событий записей,
				// чтобы они не заряжали уведомления о выборе первой записи при сортировке и фильтрации.
				await DisposeRecordsAsync();
				// Очищаем список на всякий случай, чтобы кликать было не на что.
				_allRecords = new ObservableCollection<FaceDatabaseRecordVm>();
				Records = _allRecords;
				// Only reloads triggered by ReloadRecordsAsync refresh the cache itself;
				// Initialize reads whatever the cache already holds.
				if (needUpdateCache)
					await _faceDatabaseCache.UpdateCacheAsync();
				
				// обновляем локальные данные
				var recordValues = (_records = await _faceDatabaseCache.GetRecordsAsync()).Values.ToList();
				// These checks return without throwing; the finally block still runs and leaves
				// the lists empty.
				if (cancellationToken.IsCancellationRequested)
					return;
				var groups = await _faceDatabaseCache.GetGroupsAsync();
				if (cancellationToken.IsCancellationRequested)
					return;

				FaceGroupsSelectionPanelVm = new FaceGroupsSelectionPanelVm(groups);
				await _groupEditorVm.UpdateGroupsListAsync(false);

				// Group filters are cleared because the group list may have changed;
				// FiltersVm.UpdateGroups below supplies the new groups.
				FiltersVm.GroupsFilter.Clear();
				RecordsCount = 0;
				TotalRecordsCount = recordValues.Count;

				var localNeedToUpdateCompleteIndices = await _faceDatabaseCache.NeedUpdateIndices();
				NeedToUpdateCompleteIndices = localNeedToUpdateCompleteIndices;
				// This check throws instead of returning, and the OperationCanceledException
				// handler below swallows it.
				cancellationToken.ThrowIfCancellationRequested();
				
				FiltersVm.UpdateGroups(groups);

				var recordVms = new List<FaceDatabaseRecordVm>();
				IsLoadingViewModels = true;
				// Records are built in chunks of MaxLicenseLight on a long-running task, checking
				// cancellation before each chunk. Example: 1200 records give maxChunksCount 2 and
				// passes of 500, 500 and 200; 1000 records give passes of 500, 500 and 0; zero
				// records give a single empty pass.
				await Task.Factory.StartNew(() =>
				{
					var maxChunksCount = recordValues.Count / MaxLicenseLight;
					for (var i = 0; i <= maxChunksCount; i++)
					{
						cancellationToken.ThrowIfCancellationRequested();
						var currentSteepCount = MaxLicenseLight;
						if (i == maxChunksCount)
							currentSteepCount = recordValues.Count % MaxLicenseLight;

						var currentLastValue = i * MaxLicenseLight + currentSteepCount;
						for (var j = i * MaxLicenseLight; j < currentLastValue; j++)
						{
							var faceRecord = recordValues[j];
							// Each record shares SaveRecordCommand but gets its own
							// OpenGroupsEditorCommand with no CanExecute check, unlike the public
							// OpenGroupsEditorCommand.
							var recordVm = new FaceDatabaseRecordVm(_faceDatabaseCache, faceRecord, groups, SaveRecordCommand)
							{
								OpenGroupsEditorCommand = new RelayCommand(OpenGroupsEditor)
							};
							recordVm.SelectedRecordChanged += OnSelectedRecordChangedAsync;
							recordVm.GroupsAttachStatusChanged += OnGroupsAttachStatusChanged;
							recordVm.UnrecognizedPhotoAdding += UnrecognizedFacesAdded;
							recordVm.UnrecognizedPhotoDeleting += UnrecognizedFacesDeleted;
							recordVms.Add(recordVm);
						}

						// Published after each chunk so the view can show loading progress.
						RecordsCount = recordVms.Count;
					}
				}, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);

				// Records shows everything in the current sort order, ignoring filters;
				// ReloadRecordsAsync then resets filters to match.
				_allRecords = new ObservableCollection<FaceDatabaseRecordVm>(recordVms);
				RecordsCount = _allRecords.Count;
				var recordsCollection = SortRecords(_allRecords, CurrentSortingType);
				Records = new ObservableCollection<FaceDatabaseRecordVm>(recordsCollection);

				var recordsWithUnrecognizedFacesCount = await _faceDatabaseCache.CountRecordsWithUnrecognizableFaces();
				// The count is assigned through InvokeIfRequired so that the property change is
				// raised on the UI thread.
				Invoking.InvokeIfRequired(() => RecordsWithUnrecognizedFacesCount = recordsWithUnrecognizedFacesCount);
			}
			catch (FaceCommandLicenseException ex)
			{
				LogManager.LogException(ex, "FaceDatabaseVm {5F42967D-B84D-4E65-A751-D4B66DC7BF3E}");
				IsLicenseErrorDetected = true;
			}
			catch (OperationCanceledException)
			{
				// Игнорируем отмену задачи
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "FaceDatabaseVm {3F3C0603-B7DC-4FE2-8ED7-A6EB49197945}");
			}

			finally
			{
				// Runs after success, cancellation or error alike.
				SelectFirstRecordIfNeeded();
				IsLoadingData = false;
				IsLoadingViewModels = false;
				RecordsLoaded?.Invoke();
			}
		}

		private void OnGroupsAttachStatusChanged(GroupsAttachEventArgs eventArgs)
		{
			// Keeps the group editor's per-group face counters in step with a record's group
			// changes.
			_groupEditorVm.UpdateGroupsFacesCounter(eventArgs);
		}

		private void UnrecognizedFacesAdded()
		{
			RecordsWithUnrecognizedFacesCount++;
		}

		private void UnrecognizedFacesDeleted()
		{
			RecordsWithUnrecognizedFacesCount--;
		}

		// Обновляет список записей бд на экране по текущим параметрам сортировки и фильтрации
		private async void RefreshRecordsAsync()
		{
			try
			{
				// Async void: callers cannot await it. Filtering and sorting run on the thread
				// pool, and a new collection then replaces Records instead of modifying the old
				// one.
				NeedSelectSortingType = false;
				IsLoadingData = true;
				// The group ids are read once on the calling thread; the name, info and
				// unrecognized filters are read from FiltersVm inside the background lambda.
				var selectedGroupsIds = FiltersVm.SelectedGroupsIds;
				var sortedCollection = new List<FaceDatabaseRecordVm>();
				await Task.Run(() =>
				{
					var filteredCollection = _allRecords.Where(r => FilterRecord(r, selectedGroupsIds,
						FiltersVm.FullNameFilter, FiltersVm.AdditionalInfoFilter, FiltersVm.IsUnrecognizedFilterApplied));
					sortedCollection = SortRecords(filteredCollection, CurrentSortingType);
				});
				Records = new ObservableCollection<FaceDatabaseRecordVm>(sortedCollection);
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Error while filter or sorting record {0DDEABA8-A0E6-4212-9894-32E25603E4A6}");
			}
			finally
			{
				IsLoadingData = false;
			}
		}

		/// <summary>
		/// Any SortingType value other than the four handled ones yields an empty list, and nothing
		/// is displayed.
		/// </summary>
		private List<FaceDatabaseRecordVm> SortRecords(IEnumerable<FaceDatabaseRecordVm> filteredCollection, SortingType currentSortingType)
		{
			switch (currentSortingType)
			{
				case SortingType.NewRecordsFirst:
					return filteredCollection.OrderByDescending(i => i.CreationTimeLocal).ToList();
				case SortingType.OldRecordsFirst:
					return filteredCollection.OrderBy(i => i.CreationTimeLocal).ToList();
				case SortingType.FromBeginningAlphabet:
					return filteredCollection.OrderBy(i => i.UserFullName).ToList();
				case SortingType.FromEndAlphabet:
					return filteredCollection.OrderByDescending(i => i.UserFullName).ToList();
				default:
					return new List<FaceDatabaseRecordVm>();
			}
		}

		/// <summary>
		/// The name and group checks can reject a record; then the first active option among photo,
		/// additional info and unrecognized decides alone and skips the rest. Example: with a photo
		/// loaded and an additional info filter set, only photo membership matters.
		/// </summary>
		private bool FilterRecord(FaceDatabaseRecordVm faceDatabaseRecordVm, ICollection<Guid> selectedGroupsIds,
			string fullNameFilter, string additionalInfoFilter, bool unrecognizedFilter)
		{
			// Every term in FullNameFilters must appear in at least one name part, so "ann smi"
			// needs both terms to match somewhere.
			if (!string.IsNullOrEmpty(fullNameFilter) && FiltersVm.FullNameFilters.Any(filter => !ContainsInFilters(filter, faceDatabaseRecordVm)))
				return false;

			// A record passes the group check if any of its groups is among the selected ones.
			if (selectedGroupsIds.Any())
			{
				if (!(selectedGroupsIds.Count == 0 ||
					faceDatabaseRecordVm.GetRecord().Groups.Any(faceGroup => selectedGroupsIds.Contains(faceGroup.Id))))
				{
					return false;
				}
			}

			if (FiltersVm.IsFacePhotoLoaded)
				return _recordIdsFoundByPhoto.Any(f => f == faceDatabaseRecordVm.Id);

			if (!string.IsNullOrEmpty(additionalInfoFilter))
				return faceDatabaseRecordVm.AdditionalInfo.ContainsInvariantIgnoreCase(additionalInfoFilter);

			if (unrecognizedFilter)
				return !_faceDatabaseCache.IsAllFacesRecognizable(faceDatabaseRecordVm.Id).Result;

			// With no other filter active, the selected-records filter alone decides, as set up by
			// PrepareForGroupManipulationAsync.
			return !FiltersVm.IsSelectedRecordsFilterEnabled || faceDatabaseRecordVm.IsSelected;
		}

		private bool ContainsInFilters(string filter, FaceDatabaseRecordVm faceDatabaseRecordVm)
		{
			var isFirstNameContains = faceDatabaseRecordVm.FirstName.ContainsInvariantIgnoreCase(filter);
			var isSecondNameContains = faceDatabaseRecordVm.SecondName.ContainsInvariantIgnoreCase(filter);
			var isPatronymicContains = faceDatabaseRecordVm.Patronymic.ContainsInvariantIgnoreCase(filter);
			return isFirstNameContains || isSecondNameContains || isPatronymicContains;
		}

		/// <summary>
		/// Shows all records first so that the new one appears in an unfiltered list; a cancelled
		/// file dialog returns a null frame and nothing is created.
		/// </summary>
		private async void AddNewRecord(object obj)
		{
			try
			{
				IsInRecordEditingMode = true;
				await ShowAllRecordsAsync();
				IsInFilteringRecordsMode = false;
				var frame = BitmapImageUtils.TryGetPhotoFromFile(true);
				if (frame == null)
					return;

				// Not awaited, so the next line counts _allRecords before the new record is added
				// by its save.
				OpenRecordEditorWithNewRecordAsync(Guid.Empty, frame, null);
				RecordsCount = _allRecords.Count;
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Ошибка при создании новой записи. {BD3C0BBA-DCEA-48F6-B474-64C973CA47D0}");
			}
		}

		/// <summary>
		/// A failed save is only logged; the group editor opens regardless.
		/// </summary>
		private async void OpenGroupsEditor(object sender)
		{
			try
			{
				await SaveRecordAsync();
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Error while saving record {1E1A0447-8334-4B8B-A05D-28BD2551D039}");
			}
			IsInRecordEditingMode = false;
			IsSearchPanelVisible = false;
			IsInGroupEditingMode = true;
		}

		private async void GoToGroupOperationsModeAsync(object o)
		{
			try
			{
				await SaveRecordAsync();
				GoToGroupOperationsMode();
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Ошибка при переходе в групповые операции. {7831898B-E0AD-493F-8626-7E0F06883F34}");
			}
		}

		/// <summary>
		/// The selection is cleared before group operations mode is switched on, because the
		/// SelectedRecord setter ignores assignments in that mode.
		/// </summary>
		private void GoToGroupOperationsMode()
		{
			SelectedRecord = null;
			IsSearchPanelVisible = true;
			IsGroupOperationsMode = true;
			IsGroupExclusionMode = false;
			IsGroupInclusionMode = false;
		}

		/// <summary>
		/// Target of the selected record's RecordDeleting event; it reuses the command path,
		/// confirmation included.
		/// </summary>
		private void DeleteSelectedRecord()
		{
			DeleteSelectedRecordAsync(null);
		}

		/// <summary>
		/// Deletes the selected record after confirmation. The index is taken from the displayed
		/// Records before removal, the record is dropped from both local stores and then from the
		/// cache, and finally a neighbouring record is reselected.
		/// </summary>
		private async void DeleteSelectedRecordAsync(object obj)
		{
			if (!McMessageBox.ConfirmDlg(
					AncestorHelper.FindActiveWindow(),
					string.Format(Strings.FaceRecognitionPlugin.Catalog.SureRemoveRecord, SelectedRecord.UserFullName)))
			{
				return;
			}

			// Declared outside the try so that the finally block can reselect with it.
			var selectedRecordIndex = 0;
			try
			{
				IsLoadingData = true;
				var record = SelectedRecord.GetRecord();
				var removeRecordVm = SelectedRecord;
				selectedRecordIndex = Records.IndexOf(SelectedRecord);
				_allRecords.Remove(removeRecordVm);
				_records.Remove(record.Id);
				await _faceDatabaseCache.RemoveRecordsAsync(new List<Guid> { record.Id });

				// RemoveAt uses the displayed index, which was taken before _allRecords was
				// changed.
				Records.RemoveAt(selectedRecordIndex);
				RecordsCount = _allRecords.Count;

				FaceDatabaseModified?.Invoke();
				var recordsWithUnrecognizedFacesCount = await _faceDatabaseCache.CountRecordsWithUnrecognizableFaces();
				Invoking.InvokeIfRequired(() => RecordsWithUnrecognizedFacesCount = recordsWithUnrecognizedFacesCount);
			}
			finally
			{
				IsLoadingData = false;
				SelectPreviousRecordIfPossible(selectedRecordIndex);
			}
		}

		/// <summary>
		/// Deletes every checked record in _allRecords, including those hidden by filters; the
		/// confirmation shows SelectedRecordsCount.
		/// </summary>
		private async void DeleteSelectedRecordsAsync(object obj)
		{
			var selectedRecords = _allRecords.Where(a => a.IsSelected).ToList();
			if (!selectedRecords.Any())
				return;

			if (!McMessageBox.ConfirmDlg(
					AncestorHelper.FindActiveWindow(),
					string.Format(Strings.FaceRecognitionPlugin.Catalog.DeleteSelectedRecordsMessage, SelectedRecordsCount)))
			{
				return;
			}

			try
			{
				IsLoadingData = true;
				var selectedRecordsIds = selectedRecords.Select(a => a.Id).ToList();
				// One cache call removes all ids; the local lists are updated afterwards.
				await _faceDatabaseCache.RemoveRecordsAsync(selectedRecordsIds);
				foreach (var selectedRecord in selectedRecords)
				{
					var record = selectedRecord.GetRecord();
					_allRecords.Remove(selectedRecord);
					_records.Remove(record.Id);
				}
				FaceDatabaseModified?.Invoke();
				var recordsWithUnrecognizedFacesCount = await _faceDatabaseCache.CountRecordsWithUnrecognizableFaces();
				RecordsWithUnrecognizedFacesCount = recordsWithUnrecognizedFacesCount;
				RecordsCount = _allRecords.Count;
				// An empty database leaves nothing to operate on, so listeners are told that group
				// operations mode ended.
				if (RecordsCount == 0)
					GroupOperationsModeDeactivated?.Invoke();
				await CountSelectedRecordsAsync();
				// Recounting gives zero, since the checked records are gone, and clearing filters
				// shows the remaining records.
				await ShowAllRecordsAsync();
			}
			finally
			{
				IsLoadingData = false;
			}
		}

		/// <summary>
		/// Keeps the position where possible. Example: 5 records remain; index 2 selects the record
		/// now at position 2, and index 5 selects the last one, at position 4.
		/// </summary>
		private void SelectPreviousRecordIfPossible(int index)
		{
			var recordsCount = _allRecords.Count;
			if (recordsCount == 0)
			{
				SelectedRecord = null;
				return;
			}

			if (index < recordsCount)
				SelectedRecord = _allRecords[index];
			else
				SelectedRecord = _allRecords[index - 1];
		}

		/// <summary>
		/// Falls back to the first displayed record when nothing is selected, and does nothing if
		/// the list is empty.
		/// </summary>
		private void OpenRecordEditor()
		{
			SelectFirstRecordIfNeeded();

			if (SelectedRecord == null)
				return;

			SelectedRecord.IsEditingMode = true;
			IsInRecordEditingMode = true;
			FaceDatabaseOnSelectedRecordOpened?.Invoke();
		}

		/// <summary>
		/// Command wrapper; errors are logged without details.
		/// </summary>
		private async void SaveRecordAsync(object obj)
		{
			try
			{
				await SaveRecordAsync();
			}
			catch
			{
				LogManager.LogError("Error while saving record");
			}
		}

		/// <summary>
		/// A new record is only added to the local lists here. A cache write needs
		/// IsFaceDataBaseRecordChanged to be true, plus both indices and patterns, and it adds or
		/// updates depending on whether _records already knows the id.
		/// </summary>
		private async Task SaveRecordAsync()
		{
			if (SelectedRecord == null)
				return;

			var success = true;
			try
			{
				if (_isNewRecord)
				{
					// No cache write happens in this branch; the record reaches the cache on a
					// later save, when it reports changes and its id is not yet in _records.
					_allRecords.Add(SelectedRecord);
					RecordsCount = _allRecords.Count;
					FaceDatabaseOnSelectedRecordOpened?.Invoke();
					// Обновляем список записей, чтобы новая запись корректно выводилась на экран
					RefreshRecordsAsync();
				}
				else if (SelectedRecord.IsFaceDataBaseRecordChanged())
				{ 
					SelectedRecord.UpdateGroupsInRecord();
					var faceRecord = SelectedRecord.GetRecord();

					var patterns = SelectedRecord.GetFacePatterns();
					var indexes = SelectedRecord.Indices;
					// A record without indices or patterns is not persisted, and the save still
					// counts as successful.
					if (indexes.Count > 0 && patterns.Array.Count > 0)
					{
						if (!_records.ContainsKey(SelectedRecord.Id))
						{
							var recordAddResult = await _faceDatabaseCache.AddRecordAsync(faceRecord, patterns, indexes);
							// When the cache reports an error message, the view model is taken out
							// of _allRecords and the failure triggers a reload.
							if (!string.IsNullOrWhiteSpace(recordAddResult?.ErrorMessage))
							{
								McMessageBox.Show(AncestorHelper.FindActiveWindow(), recordAddResult.ErrorMessage, Strings.FaceRecognitionPlugin.NotExcecuteCommand,
									McMessageBoxButton.OK, MessageBoxType.Error);

								_allRecords.Remove(SelectedRecord);
								success = false;
							}

							if (!_records.ContainsKey(faceRecord.Id))
								_records.Add(faceRecord.Id, faceRecord);
						}
						else
						{
							await _faceDatabaseCache.UpdateRecordAsync(faceRecord, patterns, indexes);
							// Marks the view model as matching what was just stored.
							SelectedRecord.UpdateFaceDatabaseRecord();
						}

						RecordsCount = _allRecords.Count;
						var recordsWithUnrecognizedFacesCount = await _faceDatabaseCache.CountRecordsWithUnrecognizableFaces();
						Invoking.InvokeIfRequired(() => RecordsWithUnrecognizedFacesCount = recordsWithUnrecognizedFacesCount);
						FaceDatabaseModified?.Invoke();
					}
				}
			}
			catch (FaceCommandProcessingException ex)
			{
				// Processing errors show the exception text, while other errors below show a
				// generic message; both make the save count as failed.
				LogManager.LogException(ex, "Ошибка в SaveRecordAsync: не удалось создать индекс. {7831898B-E9AD-493F-8626-7E0F06883F34}");
				McMessageBox.Show(AncestorHelper.FindActiveWindow(), ex.Message, "",
					McMessageBoxButton.OK, MessageBoxType.Error);
				success = false;
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Ошибка в SaveRecordAsync {0938299C-14FC-409E-BE15-3A5E58970E20}");
				McMessageBox.Show(AncestorHelper.FindActiveWindow(), Strings.FaceRecognitionPlugin.Catalog.ErrorAdding, "",
					McMessageBoxButton.OK, MessageBoxType.Error);
				success = false;
			}
			finally
			{
				// Success leaves record editing mode; failure reloads everything from an updated
				// cache, which also clears the filters.
				if (success)
				{
					_isNewRecord = false;
					IsInRecordEditingMode = false;
				}
				else
				{
					await ReloadRecordsAsync();
				}
			}
		}

		/// <summary>
		/// In group operations mode the event means a checkbox changed, so only the counter is
		/// updated; otherwise the record becomes the selection.
		/// </summary>
		private async void OnSelectedRecordChangedAsync(FaceDatabaseRecordVm faceDatabaseRecordVm)
		{
			try
			{
				if (IsGroupOperationsMode)
					await CountSelectedRecordsAsync();
				else
					SelectedRecord = faceDatabaseRecordVm;
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Error while selected record changed. {328357D8-F33B-4139-B31E-5AA9D27BC3FF}");
			}
		}

		/// <summary>
		/// The count is computed on the thread pool and assigned after the await, back on the
		/// calling context.
		/// </summary>
		private async Task CountSelectedRecordsAsync()
		{
			var selectedRecordsCount = 0;
			await Task.Run(() =>
				selectedRecordsCount = _allRecords.Count(i => i.IsSelected));

			SelectedRecordsCount = selectedRecordsCount;
		}

		/// <summary>
		/// Completes the pick-a-record flow started by SetPhotoForAddingForSelectedRecord: without
		/// a pending photo or a selection it just leaves the mode; otherwise it attaches the photo
		/// to the matching record and opens the editor.
		/// </summary>
		private void SelectRecordForUpdate(object obj)
		{
			if (FacePhotoToAdd == null || SelectedRecord == null)
			{
				ExitFindingRecordMode();
				return;
			}

			if (_allRecords == null || !_allRecords.Any())
				return;

			var record = _allRecords.FirstOrDefault(a => a != null && a.Id == SelectedRecord.Id);

			if (record == null)
				return;

			SelectedRecord = record;
			SelectedRecord.AddFacePhotoFromFrame(FacePhotoToAdd, EventToAddForm);
			ExitFindingRecordMode();

			OpenRecordEditor();
		}

		/// <summary>
		/// Opening the panel clears the selection first; this has to happen while the panel is
		/// still hidden, because assigning a non-null record would hide it again. Record editing
		/// mode is always the opposite of panel visibility, and closing the panel reselects the
		/// first record.
		/// </summary>
		private void ShowHideSearchPanel(object obj)
		{
			if (!IsSearchPanelVisible)
			{
				SelectedRecord = null;
			}

			IsSearchPanelVisible = !IsSearchPanelVisible;
			IsInRecordEditingMode = !IsSearchPanelVisible;

			if (!IsSearchPanelVisible)
				SelectFirstRecordIfNeeded();
		}

		private void ExitFindingRecordMode()
		{
			FacePhotoToAdd = null;
			IsInFilteringRecordsMode = false;
		}

		/// <summary>
		/// Uses the face selector's index if present, or else the pattern's binary index, as a
		/// search photo, so FilterRecordsAsync takes the photo branch.
		/// </summary>
		private async void FindPhotoDuplicatesAsync()
		{
			try
			{
				var selectedItem = SelectedRecord.SelectedItem;
				var index = selectedItem.FaceSelectorVm.FaceData.Index ?? selectedItem.FacePattern.BinaryIndex.Bytes;
				var faceFrame = selectedItem.Photo;
				FiltersVm.FaceFilterPanelVm.SetFacePhoto(faceFrame, index);
				await FilterRecordsAsync();
				IsSearchPanelVisible = true;
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Error while finding record duplicates. {2A492022-F392-4DDA-B94A-1BA0C3B658FE}");
				// Уходим на страницу результирующего списка, чтобы утилизировать ненужные фильтры
				IsSearchPanelVisible = false;
			}
		}

		// Массовые операции с группами
		private async void IncludeInGroupsAsync()
		{
			try
			{
				// Applies the change to the displayed records, which
				// PrepareForGroupManipulationAsync limited to the checked ones, then restores the
				// full group operations view.
				await ChangeMembershipInGroupsForRecords(true);
				await GoBackToGroupOperationsModeAsync();
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Ошибка при пакетном включении в группы. {C83E70E3-9828-408F-8791-17E53DD80071}");
			}
		}

		private async void ExcludeFromGroupsAsync()
		{
			try
			{
				await ChangeMembershipInGroupsForRecords(false);
				await GoBackToGroupOperationsModeAsync();
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Ошибка при пакетном исключении из групп. {C83E70E3-9828-408F-8791-17E53DD80071}");
			}
		}

		/// <summary>
		/// Updates each displayed record's groups and writes it to the cache one by one; _records
		/// is not touched, and a failure stops the loop with the records before it already stored.
		/// </summary>
		private async Task ChangeMembershipInGroupsForRecords(bool isMember)
		{
			IsLoadingData = true;
			try
			{
				foreach (var faceDatabaseRecordVm in Records)
				{
					faceDatabaseRecordVm.ChangeMembershipInGroups(FaceGroupsSelectionPanelVm.SelectedGroupIds, isMember);
					var faceRecord = faceDatabaseRecordVm.GetRecord();
					var facePatterns = faceDatabaseRecordVm.GetFacePatterns();
					var indexes = faceDatabaseRecordVm.Indices;
					
					await _faceDatabaseCache.UpdateRecordAsync(faceRecord, facePatterns, indexes);
				}
			}
			finally
			{
				IsLoadingData = false;
			}
		}

		private async void GoToGroupExclusionModeAsync()
		{
			// Checks only the displayed records, so checked records hidden by filters do not
			// count.
			if (!AreAnyRecordsSelected)
				return;

			IsGroupExclusionMode = true;
			await PrepareForGroupManipulationAsync();
		}

		private async void GoToGroupInclusionModeAsync()
		{
			if (!AreAnyRecordsSelected)
				return;

			IsGroupInclusionMode = true;
			await PrepareForGroupManipulationAsync();
		}

		/// <summary>
		/// Leaves group operations mode without raising an event and clears all filters except the
		/// one for selected records, so Records shows only the checked records; then clears the
		/// group choice in the selection panel.
		/// </summary>
		private async Task PrepareForGroupManipulationAsync()
		{
			IsGroupOperationsMode = false;
			ClearRecordsFilters();
			// Оставляем фильтр по выбранным записям
			FiltersVm.IsSelectedRecordsFilterEnabled = true;
			// Group operations mode is off by now, so the SelectedRecord setter accepts
			// assignments again during refiltering.
			await FilterRecordsAsync();
			FaceGroupsSelectionPanelVm.UnselectAllGroups();
		}

		private bool AreAnyRecordsSelected => Records.Any(r => r.IsSelected);

		private async void GoBackToGroupOperationsModeAsync(object o)
		{
			try
			{
				await GoBackToGroupOperationsModeAsync();
			}
			catch (Exception ex)
			{
				LogManager.LogException(ex, "Ошибка при возврате в режим групповых операций. {C83E70E3-9828-408F-8791-17E53DD80071}");
			}
		}
	}
}
