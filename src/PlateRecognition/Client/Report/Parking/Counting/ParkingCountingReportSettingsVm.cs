/*
 * Holds the filters for the parking counting report: date range, car groups, parking zones, plate
 * text, chart step and database. GetSearchOptions packs them into filter parameters, and
 * GetQueryOptions turns them into raw archive query options. IsSearchReady requires a selected
 * zone. Changing either date bound rebuilds the offered chart steps. Groups load asynchronously
 * from the client cache at construction and again whenever the car database closes. The view
 * reacts to the ReportExporting and ReportChanging events.
 */
using Gardalor;
using Gardalor.Archiving;
using GUISDK.Helpers;
using GUISDK.Reports;
using Localization;
using PlateRecognition.Client.CarDatabase;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Report.Parking.Common;
using PlateRecognition.Common;
using FaceVACSPlugin.GUI;
using PlateRecognition.Report.Parking.Counting;
using PlateRecognition.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace PlateRecognition.Client.Report.Parking.Counting
{
	using Strings = Localization.Strings;

	internal class ParkingCountingReportSettingsVm : BaseViewModel
	{
		private readonly ICarContext _carContext;

		/// <summary>
		/// Maps channel ids to database descriptions; GetChannels uses it to keep only channels of
		/// CurrentDatabase.
		/// </summary>
		private readonly PlateDatabaseDescriptionProvider _databaseDescriptionProvider;

		public ParkingCountingReportSettingsVm(ICarContext carContext, Dictionary<Guid, ParkingZoneSettings> zones, Guid pluginId)
		{
			_carContext = carContext;
			ChartSteps = new ObservableCollection<ChartStep>();
			FilterDateTimeLocalStart = DateTime.Now.AddDays(-1.0);
			FilterDateTimeLocalEnd = DateTime.Now;
			FilterGroups = new ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm>();
			// InitGroups is async void and is not awaited, so FilterGroups may still be empty when
			// the constructor returns.
			InitGroups();
			// Reloads the group list whenever the car database closes.
			carContext.DatabasePresenter.CarDatabaseClosed += InitGroups;
			ParkingZones = new ComboWithCheckBoxesItems<ParkingZoneComboWithCheckBoxesVm>();
			foreach (ParkingZoneSettings value in zones.Values)
			{
				// Every zone starts unselected, so IsSearchReady fails until the user checks one.
				ParkingZones.Add(new ParkingZoneComboWithCheckBoxesVm(value, isSelected: false));
			}
			// Set after both date bounds, so it overrides whatever step UpdateAvailableChartSteps
			// picked, even if Day is not in ChartSteps.
			SelectedChartStep = ChartStep.Day;
			ClearFiltersCommand = new GUISDK.Controls.RelayCommand(ClearFilters);
			ExportCommand = new GUISDK.Controls.RelayCommand(delegate
			{
				this.ReportExporting?.Invoke();
			});
			_databaseDescriptionProvider = new PlateDatabaseDescriptionProvider(_carContext.PluginToolSet);
			Databases = _databaseDescriptionProvider.GetAllDescriptions();
			// Stores the value through NotifyPropertySet instead of the property setter, so
			// ReportChanging is not raised during construction.
			NotifyPropertySet(() => CurrentDatabase, _carContext.ClientCache.PlateDatabaseDescription);
		}

		public event Action ReportExporting;

		public event Action ReportChanging;

		public System.Windows.Input.ICommand ClearFiltersCommand { get; }

		public System.Windows.Input.ICommand ExportCommand { get; }

		public bool IsLicenseError
		{
			get
			{
				return NotifyPropertyGet(() => IsLicenseError);
			}
			set
			{
				NotifyPropertySet(() => IsLicenseError, value);
			}
		}

		public DateTime FilterDateTimeLocalStart
		{
			get
			{
				return NotifyPropertyGet(() => FilterDateTimeLocalStart);
			}
			set
			{
				NotifyPropertySet(() => FilterDateTimeLocalStart, value);
				UpdateAvailableChartSteps();
			}
		}

		public DateTime FilterDateTimeLocalEnd
		{
			get
			{
				return NotifyPropertyGet(() => FilterDateTimeLocalEnd);
			}
			set
			{
				NotifyPropertySet(() => FilterDateTimeLocalEnd, value);
				UpdateAvailableChartSteps();
			}
		}

		public ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm> FilterGroups { get; }

		public ComboWithCheckBoxesItems<ParkingZoneComboWithCheckBoxesVm> ParkingZones { get; }

		public string FilterPlateString
		{
			get
			{
				return NotifyPropertyGet(() => FilterPlateString);
			}
			set
			{
				NotifyPropertySet(() => FilterPlateString, value);
			}
		}

		public bool IsReportCreated
		{
			get
			{
				return NotifyPropertyGet(() => IsReportCreated);
			}
			set
			{
				NotifyPropertySet(() => IsReportCreated, value);
			}
		}

		public ChartStep? SelectedChartStep
		{
			get
			{
				return NotifyPropertyGet(() => SelectedChartStep);
			}
			set
			{
				NotifyPropertySet(() => SelectedChartStep, value);
			}
		}

		public PlateDatabaseDescription CurrentDatabase
		{
			get
			{
				return NotifyPropertyGet(() => CurrentDatabase);
			}
			set
			{
				NotifyPropertySet(() => CurrentDatabase, value);
				// Raised after every assignment through this setter, with no check for an
				// unchanged value.
				this.ReportChanging?.Invoke();
			}
		}

		public IReadOnlyCollection<PlateDatabaseDescription> Databases { get; }

		public ObservableCollection<ChartStep> ChartSteps { get; }

		/// <summary>
		/// A null chart step becomes default(ChartStep) through GetValueOrDefault; the zone and
		/// group lists hold only the checked entries.
		/// </summary>
		public ParkingCountingReportFilterParams GetSearchOptions()
		{
			return new ParkingCountingReportFilterParams((from z in ParkingZones.Where((ParkingZoneComboWithCheckBoxesVm z) => z.IsSelected)
				select z.Zone.ZoneId).ToList(), (from a in FilterGroups
				where a.IsSelected
				select a.GroupVm.Id).ToList(), FilterDateTimeLocalStart, FilterDateTimeLocalEnd, FilterPlateString, SelectedChartStep.GetValueOrDefault());
		}

		public bool IsSearchReady(out ReportBuildingException exception)
		{
			// True only when at least one zone is checked; an empty zone list is treated as not
			// ready.
			if (ParkingZones.Count != 0 && !ParkingZones.All((ParkingZoneComboWithCheckBoxesVm z) => !z.IsSelected))
			{
				exception = null;
				return true;
			}
			exception = new ReportBuildingException(Strings.Plugins.WorkTimeTracking.MessageNoZones);
			return false;
		}

		public IEnumerable<IChannelDescription> GetChannels()
		{
			// The channel list is copied once, but the returned query is deferred, so
			// GetDescription runs again on every enumeration.
			IEnumerable<IChannelDescription> enumerable = _carContext.PluginToolSet.ConfigReader.GetChannels().ToList();
			return from channel in enumerable
				where Equals(_databaseDescriptionProvider.GetDescription(channel.Id), CurrentDatabase)
				select channel;
		}

		/// <summary>
		/// Starts with one query option set per group filter result, or a single empty set when no
		/// group is checked. It then adds zone and plate comparisons to each set. For example,
		/// plate text "AB 12" adds Like "%AB12%" on column 1.
		/// </summary>
		public async Task<List<RawQueryOptions>> GetQueryOptions()
		{
			List<RawQueryOptions> queryOptionsList = new List<RawQueryOptions>();
			if (FilterGroups.Count > 0 && FilterGroups.Any((CarGroupComboWithCheckBoxesVm a) => a.IsSelected))
			{
				CarReportSettingsVm.FillGroupOptions(await GetQueryPlatesForGroupFilter(), queryOptionsList);
			}
			else
			{
				queryOptionsList.Add(new RawQueryOptions());
			}
			if (ParkingZones.Count > 0 && ParkingZones.Any((ParkingZoneComboWithCheckBoxesVm a) => a.IsSelected))
			{
				List<Guid> zonesIntList = (from z in ParkingZones.Where((ParkingZoneComboWithCheckBoxesVm z) => z.IsSelected)
					select z.Zone.ZoneId).ToList();
				// Checking all zones is handled like checking none, so no zone comparison is
				// added.
				if (zonesIntList.Count != ParkingZones.Count)
				{
					FillZoneOptions(zonesIntList, queryOptionsList);
				}
			}
			if (!string.IsNullOrEmpty(FilterPlateString))
			{
				string filterPlateTextWithOutSpace = PlateNumberHelper.RemoveSpaces(FilterPlateString);
				foreach (RawQueryOptions item in queryOptionsList)
				{
					item.AddComparison(1, ArchiveDbDataComparisonTypes.Like, "%" + filterPlateTextWithOutSpace + "%");
				}
			}
			return queryOptionsList;
		}

		/// <summary>
		/// Returns the whitespace-free plates of records in any checked group, each plate once; the
		/// list is empty when no group is checked.
		/// </summary>
		private async Task<List<string>> GetQueryPlatesForGroupFilter()
		{
			bool hasSelectedGroups = FilterGroups.Count > 0 && FilterGroups.Any((CarGroupComboWithCheckBoxesVm a) => a.IsSelected);
			List<string> curCarIds = new List<string>();
			if (!hasSelectedGroups)
			{
				return curCarIds;
			}
			List<CarRecord> recordsAsync;
			try
			{
				// A failed cache read is logged and passed on to the caller.
				recordsAsync = await _carContext.ClientCache.GetRecordsAsync();
			}
			catch (Exception ex)
			{
				PlateRecognitionCommon.Logger.LogException(ex, "ReportSettings-searchCarByGroup");
				// Rethrows with the original stack so GetQueryOptions fails instead of building a
				// query from a partial list.
				throw;
			}
			foreach (CarRecord item in recordsAsync)
			{
				string plate = item.GetLicensePlateNumberWithOutWhitespace();
				if (FilterByGroup(item.Groups) && !curCarIds.Contains(plate))
				{
					curCarIds.Add(plate);
				}
			}
			return curCarIds;
		}

		/// <summary>
		/// True as soon as any group of the record has the id of a checked filter entry; a record
		/// with no groups never matches.
		/// </summary>
		private bool FilterByGroup(List<CarGroup> groups)
		{
			foreach (CarGroup group in groups)
			{
				foreach (CarGroupComboWithCheckBoxesVm filterGroup in FilterGroups)
				{
					if (filterGroup.GroupVm.Id == group.Id && filterGroup.IsSelected)
					{
						return true;
					}
				}
			}
			return false;
		}

		private void FillZoneOptions(List<Guid> zoneIds, List<RawQueryOptions> queryOptionsList)
		{
			// Builds three parallel lists with one entry per zone, e.g. two zones give columns [0,
			// 0], [Equal, Equal] and [id1, id2], and applies them to every option set.
			List<int> columns = Enumerable.Repeat(0, zoneIds.Count).ToList();
			List<ArchiveDbDataComparisonTypes> typesOfComp = Enumerable.Repeat(ArchiveDbDataComparisonTypes.Equal, zoneIds.Count).ToList();
			List<object> comparedValues = zoneIds.Select((Guid i) => (object)i).ToList();
			foreach (RawQueryOptions rawQueryOptions in queryOptionsList)
			{
				rawQueryOptions.AddComparison(columns, typesOfComp, comparedValues);
			}
		}

		/// <summary>
		/// Leaves the date range and database unchanged and resets the step to Day.
		/// </summary>
		private void ClearFilters(object o)
		{
			foreach (CarGroupComboWithCheckBoxesVm filterGroup in FilterGroups)
			{
				filterGroup.IsSelected = false;
			}
			foreach (ParkingZoneComboWithCheckBoxesVm parkingZone in ParkingZones)
			{
				parkingZone.IsSelected = false;
			}
			FilterPlateString = string.Empty;
			SelectedChartStep = ChartStep.Day;
		}

		/// <summary>
		/// Async void, so all exceptions are caught here. FilterGroups is cleared only after the
		/// load succeeds, so a failed reload keeps the old entries, while a successful reload drops
		/// earlier selections because new items start unchecked.
		/// </summary>
		private async void InitGroups()
		{
			try
			{
				List<CarGroup> groups = await _carContext.ClientCache.GetGroupsAsync();
				FilterGroups.Clear();
				foreach (CarGroup group in groups)
				{
					CarGroupComboWithCheckBoxesVm item = new CarGroupComboWithCheckBoxesVm(group, isSelected: false, default(Color));
					FilterGroups.Add(item);
				}
			}
			catch (CarCommandLicenseException exception)
			{
				// Only the license exception sets IsLicenseError; other failures are just logged.
				IsLicenseError = true;
				IMcLogger logger = PlateRecognitionCommon.Logger;
				logger?.LogException(exception, "Failed to init groups for ParkingCountingReport");
			}
			catch (Exception exception2)
			{
				IMcLogger logger2 = PlateRecognitionCommon.Logger;
				logger2?.LogException(exception2, "Failed to init groups for ParkingCountingReport");
			}
		}

		/// <summary>
		/// The steps offered depend on the span. Minute is offered up to 60 minutes, Hour up to one
		/// day, Day up to one week and Week up to 60 days, each from its own length upward. Month
		/// is offered from its length upward. An end before the start gives a negative span, so
		/// only Minute is offered.
		/// </summary>
		private void UpdateAvailableChartSteps()
		{
			ChartSteps.Clear();
			TimeSpan span = FilterDateTimeLocalEnd - FilterDateTimeLocalStart;
			if (span <= TimeSpan.FromMinutes(60.0))
			{
				ChartSteps.Add(ChartStep.Minute);
			}
			if (span >= ChartStep.Hour.ConvertToTimeSpan() && span <= ChartStep.Day.ConvertToTimeSpan())
			{
				ChartSteps.Add(ChartStep.Hour);
			}
			if (span >= ChartStep.Day.ConvertToTimeSpan() && span <= ChartStep.Week.ConvertToTimeSpan())
			{
				ChartSteps.Add(ChartStep.Day);
			}
			if (span >= ChartStep.Week.ConvertToTimeSpan() && span <= TimeSpan.FromDays(60.0))
			{
				ChartSteps.Add(ChartStep.Week);
			}
			if (span >= ChartStep.Month.ConvertToTimeSpan())
			{
				ChartSteps.Add(ChartStep.Month);
			}
			// Keeps the current step if it is still offered, otherwise takes the first offered
			// one. On an empty list FirstOrDefault gives default(ChartStep), so SelectedChartStep
			// then holds that value rather than null.
			SelectedChartStep = ((SelectedChartStep.HasValue && ChartSteps.Contains(SelectedChartStep.Value)) ? ChartSteps.FirstOrDefault((ChartStep c) => c == SelectedChartStep) : ChartSteps.FirstOrDefault());
		}
	}
}
