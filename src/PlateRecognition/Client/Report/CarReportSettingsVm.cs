/*
 * Holds the filter settings for a car report and turns them into a list of archive queries.
 * Initialize must run first. It stores the car context, starts loading car groups into the group
 * filter, reloads them whenever the car database closes, sets a one-day time window ending now,
 * and loads the available databases. GetQueryOptions resolves the group and last-name filters
 * against the cached car records into plate numbers, which FillGroupOptions splits into queries of
 * at most twenty plates each. It then adds the direction and plate conditions to every query.
 * Picking another database or clearing the filters raises events so the view can close or rebuild
 * the report.
 */
using Gardalor.GUI;
using Gardalor.Archiving;
using GUISDK;
using GUISDK.Helpers;
using GUISDK.Controls;
using FaceVACSPlugin.GUI;
using PlateRecognition.Client.CarDatabase;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Threading.Tasks;

namespace PlateRecognition.Client.Report
{
  class CarReportSettingsVm : BaseViewModel
  {
    /// <summary>
    /// Most plate numbers per query in FillGroupOptions; for example, 45 plates give three queries
    /// holding 20, 20 and 5.
    /// </summary>
    const int CarIdsPartSize = 20;
    /// <summary>
    /// Сигнал о попытке сформировать отчёт
    /// </summary>
    public event Action ShouldStartBuildReport;

    // Сигнал, что необходимо закрыть текущий отчёт
    public event Action ReportChanging;

    public bool IsLicenseError
    {
      get { return NotifyPropertyGet(() => IsLicenseError); }
      set { NotifyPropertySet(() => IsLicenseError, value); }
    }

    /// <summary>
    /// Фильтр по сторонам прохода
    /// </summary>
    public ComboWithCheckBoxesItems<CarDirectionComboWithCheckBoxesVm> FilterDirections
    {
      get { return NotifyPropertyGet(() => FilterDirections); }
      set { NotifyPropertySet(() => FilterDirections, value); }
    }
    /// <summary>
    /// Фильтр по группам автомобилей
    /// </summary>
    public ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm> FilterGroups
    {
      get { return NotifyPropertyGet(() => FilterGroups); }
      set { NotifyPropertySet(() => FilterGroups, value); }
    }

    /// <summary>
    /// Фильтр по местному времени (начало)
    /// </summary>
    public DateTime FilterDateTimeLocalStart
    {
      get { return NotifyPropertyGet(() => FilterDateTimeLocalStart); }
      set { NotifyPropertySet(() => FilterDateTimeLocalStart, value); }
    }

    /// <summary>
    /// Фильтр по местному времени (конец)
    /// </summary>
    public DateTime FilterDateTimeLocalEnd
    {
      get { return NotifyPropertyGet(() => FilterDateTimeLocalEnd); }
      set { NotifyPropertySet(() => FilterDateTimeLocalEnd, value); }
    }

    public bool FilterIsUseBackwardOrder
    {
      get { return NotifyPropertyGet(() => FilterIsUseBackwardOrder); }
      set { NotifyPropertySet(() => FilterIsUseBackwardOrder, value); }
    }

    /// <summary>
    /// Фильтр по номеру машин
    /// </summary>
    public string FilterPlateString
    {
      get { return NotifyPropertyGet(() => FilterPlateString); }
      set { NotifyPropertySet(() => FilterPlateString, value); }
    }

    /// <summary>
    /// Фильтр по фамилии
    /// </summary>
    public string FilterLastName
    {
      get { return NotifyPropertyGet(() => FilterLastName); }
      set
      {
        NotifyPropertySet(() => FilterLastName, value);
      }
    }
    /// <summary>
    /// Команда очистки фильтра по машинам
    /// </summary>
    public ICommand ClearCarFiltersCommand
    {
      get { return NotifyPropertyGet(() => ClearCarFiltersCommand); }
      set { NotifyPropertySet(() => ClearCarFiltersCommand, value); }
    }
    /// <summary>
    /// Были ли применены автомобильные фильтры
    /// </summary>
    public bool IsAnyCarFilterApplied
    {
      get { return NotifyPropertyGet(() => IsAnyCarFilterApplied); }
      set { NotifyPropertySet(() => IsAnyCarFilterApplied, value); }
    }
    /// <summary>
    /// Используется ли фильтрация по времени
    /// </summary>
    public bool IsUseTimeFilter
    {
      get { return NotifyPropertyGet(() => IsUseTimeFilter); }
      set { NotifyPropertySet(() => IsUseTimeFilter, value); }
    }

    public PlateDatabaseDescription CurrentDatabase
    {
      get { return NotifyPropertyGet(() => CurrentDatabase); }
      set
      {
        NotifyPropertySet(() => CurrentDatabase, value);
        // Raised on every assignment through this setter, so the open report is closed when the
        // user picks a database; Initialize sets the first value without going through here.
        ReportChanging?.Invoke();
      }
    }

    public IReadOnlyCollection<PlateDatabaseDescription> Databases
    {
      get { return NotifyPropertyGet(() => Databases); }
      set
      {
        NotifyPropertySet(() => Databases, value);
      }
    }

    /// <summary>
    /// В настоящий момент используется фильтр по группам
    /// </summary>
    public bool IsUseGroupFilter
    {
      get
      {
        // True only when at least one group item is checked; an empty group list gives false.
        if (FilterGroups.Count > 0)
        {
          return FilterGroups.Any(a => a.IsSelected);
        }
        return false;
      }
    }

    private ICarContext _carContext;

    public CarReportSettingsVm()
    {
      FilterGroups = new ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm>();
      // One item for each direction value 0, -1 and 1; AddDirectionOptions compares these values
      // as they are against the Direction column.
      FilterDirections = new ComboWithCheckBoxesItems<CarDirectionComboWithCheckBoxesVm>()
      {
        new CarDirectionComboWithCheckBoxesVm(0),
        new CarDirectionComboWithCheckBoxesVm(-1),
        new CarDirectionComboWithCheckBoxesVm(1),
      };
      // The command parameter is ignored.
      ClearCarFiltersCommand = new RelayCommand(ClearAutoVprsFilters);
    }

    /// <summary>
    /// Получить запросы по текущим фильтрам
    /// </summary>
    public async Task<List<RawQueryOptions>> GetQueryOptions()
    {
      var queryOptionsList = new List<RawQueryOptions>();
      var searchCarByGroup = FilterGroups.Count > 0 && FilterGroups.Any(a => a.IsSelected);
      var searchCarByPlate = !string.IsNullOrEmpty(FilterPlateString);
      var searchCarByPlateLastName = !string.IsNullOrEmpty(FilterLastName);
      var searchCarByDirection = FilterDirections.Any(a => a.IsSelected);
      var noFiltersApplied = !searchCarByGroup && !searchCarByPlate && !searchCarByDirection && !searchCarByPlateLastName;
      // Updated as a side effect of each call, so it reflects the filters used by the latest query
      // build.
      IsAnyCarFilterApplied = !noFiltersApplied;

      // With a group or last-name filter there is one query per chunk of matching plates;
      // otherwise a single empty query is added so the direction and plate conditions below have
      // something to attach to.
      if (searchCarByGroup || searchCarByPlateLastName)
      {
        var groupFilterCarIds = await GetQueryPlatesForGroupFilter();
        FillGroupOptions(groupFilterCarIds, queryOptionsList);      
      }
      else
      {
        queryOptionsList.Add(new RawQueryOptions());
      }

      if (searchCarByDirection)
      {
        // Direction conditions go onto every query, so each plate chunk is also limited by
        // direction.
        AddDirectionOptions(queryOptionsList);
      }

      if (searchCarByPlate)
      {
        // Spaces are removed and the text is wrapped in % on both sides, so "A 123" becomes the
        // Like pattern %A123% and matches any Plate1 that contains it.
        var plateString = PlateNumberHelper.RemoveSpaces(FilterPlateString);

        foreach (var queryOptions in queryOptionsList)
        {
          queryOptions.AddComparison((int)CarRecord.HeaderIndex.Plate1, ArchiveDbDataComparisonTypes.Like, $"%{plateString}%");
        }
      }

      return queryOptionsList;
    }

    public void Initialize(ICarContext carContext)
    {
      _carContext = carContext;
      // InitGroups is async void and isn't awaited, so the group list may fill after Initialize
      // returns.
      InitGroups();
      carContext.DatabasePresenter.CarDatabaseClosed += OnCarDatabaseClosed;
      InitDateTimeSelector();
      var databaseProvider = new PlateDatabaseDescriptionProvider(carContext.PluginToolSet);
      Databases = databaseProvider.GetAllDescriptions();
      // Set through NotifyPropertySet instead of the property setter, so ReportChanging is not
      // raised during initialization.
      NotifyPropertySet(() => CurrentDatabase, _carContext.ClientCache.PlateDatabaseDescription);
    }


    /// <summary>
    /// Инициализация DateTime
    /// </summary>
    private void InitDateTimeSelector()
    {
      // The default window covers the last 24 hours up to the moment of initialization.
      FilterDateTimeLocalEnd = System.DateTime.Now;
      FilterDateTimeLocalStart = System.DateTime.Now.AddDays(-1);
    }

    private void ClearAutoVprsFilters(object o)
    {
      // Resets every car filter and then asks for the report to be rebuilt with no car conditions.
      FilterPlateString = string.Empty;
      FilterLastName = string.Empty;
      foreach (var item in FilterGroups)
      {
        item.IsSelected = false;
      }
      foreach (var item in FilterDirections)
      {
        item.IsSelected = false;
      }

      ShouldStartBuildReport?.Invoke();
    }

    /// <summary>
    /// Заполнить запрос по номерам автомобилей
    /// </summary>
    internal static void FillGroupOptions(List<string> groupFilterCarIds, List<RawQueryOptions> queryOptionsList)
    {
      // Parallel lists with one entry per plate, each comparing column Plate1 with Equal, so index
      // i of all three lists describes the same condition.
      var typeList = new List<int>();
      var compareType = new List<ArchiveDbDataComparisonTypes>();
      for (var curRecord = 0; curRecord < groupFilterCarIds.Count; curRecord++)
      {
        typeList.Add((int)CarRecord.HeaderIndex.Plate1);
        compareType.Add((ArchiveDbDataComparisonTypes)ArchiveDbDataComparisonTypes.Equal);
      }

      // Если нету подходящих - добавляем условие, которое ни одному не подойдёт
      if(!groupFilterCarIds.Any())
      {
        typeList.Add((int)CarRecord.HeaderIndex.Plate1);
        compareType.Add((ArchiveDbDataComparisonTypes)ArchiveDbDataComparisonTypes.Equal);
        // The entry is appended to the caller's list. This still produces one query, so a group
        // filter with no matches restricts the results instead of leaving the query unfiltered.
        groupFilterCarIds.Add("-1");
      }

      // Ceiling division: 20 plates give 1 query, 21 give 2, and the single placeholder gives 1.
      var groupQueriesCount = (groupFilterCarIds.Count + CarIdsPartSize - 1) / CarIdsPartSize;
      for (var curGroupQuery = 0; curGroupQuery < groupQueriesCount; curGroupQuery++)
      {
        var queryOptions = new RawQueryOptions();

        var typesPart = new List<int>();
        var comparePart = new List<ArchiveDbDataComparisonTypes>();
        var dataPart = new List<object>();

        // Walks the slice for this chunk; the bounds check skips the positions past the end in the
        // last, partial chunk.
        for (var curRecord = curGroupQuery * CarIdsPartSize; curRecord < (curGroupQuery + 1) * CarIdsPartSize; curRecord++)
        {
          if (curRecord < groupFilterCarIds.Count)
          {
            typesPart.Add(typeList[curRecord]);
            comparePart.Add(compareType[curRecord]);
            dataPart.Add(groupFilterCarIds[curRecord]);
          }
        }

        // All comparisons of one chunk go into one query, and that query is appended after any
        // queries already in the list.
        queryOptions.AddComparison(typesPart, comparePart, dataPart);
        queryOptionsList.Add(queryOptions);
      }
    }

    private void AddDirectionOptions(List<RawQueryOptions> queryOptionsList)
    {
      // Values and their column and comparison lists are built in two passes over the same items
      // in the same order, so their indexes line up; two checked directions give two Direction
      // Equal conditions.
      var data = new List<object>();
      foreach(var item in FilterDirections)
      {
        if(item.IsSelected)
          data.Add(item.Direction);
      }

      var types = new List<int>();
      var compareType = new List<ArchiveDbDataComparisonTypes>();
      foreach (var item in FilterDirections)
      {
        if (item.IsSelected)
        {
          types.Add((int)CarRecord.HeaderIndex.Direction);
          compareType.Add((ArchiveDbDataComparisonTypes)ArchiveDbDataComparisonTypes.Equal);
        }
      }

      foreach(var query in queryOptionsList)
      {
        query.AddComparison(types, compareType, data);
      }
    }

    /// <summary>
    /// Фильтр по группам автомобилей
    /// </summary>
    private bool FilterByGroup(List<CarGroup> groups)
    {
      // True as soon as any of the car's groups has the same Id as a checked filter group; if no
      // group is checked, the result is always false.
      foreach (var carGroup in groups)
      {
        foreach (var filterGroup in FilterGroups)
        {
          if (filterGroup.GroupVm.Id == carGroup.Id)
          {
            if (filterGroup.IsSelected)
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    private bool FilterByLastName(string carLastName)
    {
      // Case-insensitive substring match done by lowering both strings; it is only reached when
      // FilterLastName is non-empty.
      if (carLastName.ToLower().Contains(FilterLastName.ToLower()))
      {
        return true;
      }

      return false;
    }

    private void OnCarDatabaseClosed()
    {
      // Groups are reloaded after the car database closes, which also clears any checked group
      // selections.
      this.InitGroups();
    }

    /// <summary>
    /// Получаем номера подходящих машин (с учётом фильтра по группам и по фамилии)
    /// </summary>
    private async Task<List<string>> GetQueryPlatesForGroupFilter()
    {
      // Recomputes the same flags as GetQueryOptions from the current filter state.
      var searchCarByGroup = FilterGroups.Count > 0 && FilterGroups.Any(a => a.IsSelected);
      var searchCarByPlateLastName = !string.IsNullOrEmpty(FilterLastName);

      // список отфильтрованных машин по группе или по фамилии
      List<CarRecord> allRecords;
      var curCarIds = new List<string>();
      if (searchCarByGroup || searchCarByPlateLastName)
      {
        try
        {
          allRecords = await _carContext.ClientCache.GetRecordsAsync();
        }
        catch (Exception exception)
        {
          // On failure the error is logged and the code carries on with no records, so the group
          // filter ends up with the no-match placeholder.
          PlateRecognitionCommon.Logger.LogException(exception, "ReportSettings-searchCarByGroup");
          allRecords = new List<CarRecord>();
        }
        foreach (var carRecord in allRecords)
        {
          var filterByGroup = FilterByGroup(carRecord.Groups);
          // A car is kept if it matches the group filter or the last-name filter; the two filters
          // are combined with OR.
          var filterByLastName = searchCarByPlateLastName && FilterByLastName(carRecord.CarOwnerSecondName);

          if (filterByGroup || filterByLastName)
          {
            var plateNumber = carRecord.GetLicensePlateNumberWithOutWhitespace();
            // Several records with the same plate add it only once; the check is a linear search
            // of the list.
            if(!curCarIds.Contains(plateNumber))
              curCarIds.Add(plateNumber);
          }
        }
      }
      return curCarIds;
    }

    /// <summary>
    /// Заполняем группы и проверяем лицензию
    /// </summary>
    private async void InitGroups()
    {
      try
      {
        // Cleared before the await, so old groups and their checked state disappear at once, even
        // if loading then fails.
        FilterGroups.Clear();
        var groups = await _carContext.ClientCache.GetGroupsAsync();
        foreach (var carGroup in groups)
        {
          FilterGroups.Add(new CarGroupComboWithCheckBoxesVm(carGroup, false, BrushColorIntConverterHelper.GetColorFromInt(carGroup.Color)));
        }
      }
      catch (CarCommandLicenseException exception)
      {
        // Only a license failure sets the flag; other exceptions are just logged, leaving the
        // group list empty or partly filled.
        IsLicenseError = true;
        PlateRecognitionCommon.Logger.LogException(exception, "ReportSettings-InitGroups");
      }
      catch (Exception exception)
      {
        PlateRecognitionCommon.Logger.LogException(exception, "ReportSettings-InitGroups");
      }
    }
  }
}
