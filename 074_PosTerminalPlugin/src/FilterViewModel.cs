using Gardalor;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Helpers;
using GUISDK.Controls;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

/// <summary>
/// Holds the receipt filter the operator edits; CreateFilterQuery turns it into a query and
/// FilterApplied tells listeners to run it.
/// </summary>
internal class FilterViewModel : BaseViewModel
{
    readonly IPluginsConfigReader pluginConfigReader;
    /// <summary>
    /// Дерево каналов с монитора
    /// </summary>
    private ChannelFilterTreeController channelsTree = null;

    private readonly ICommand addFilterKeywordCommand;
    private readonly ICommand deleteFilterKeywordCommand;
    private readonly ICommand clearFilterCommand;
    private readonly ICommand applyFilterCommand;

    /// <summary>
    /// Колонка ввода ключевых слов для фильтра
    /// </summary>
    private readonly ObservableCollection<KeywordFilterViewModel> filterKeywords;

    public FilterViewModel(IPluginsConfigReader ar)
    {
        pluginConfigReader = ar;

        // The default window is the last 24 hours up to the moment the view model is built; both
        // ends are local time and are converted to UTC only in CreateFilterQuery.
        FilterStartTimeLocal = DateTime.Now.AddDays(-1);
        FilterEndTimeLocal = DateTime.Now;
        IsEventsOrderDescending = true;

        // Starts with one empty keyword row so the editor always shows an input; empty rows are
        // dropped when the query is built.
        filterKeywords = new ObservableCollection<KeywordFilterViewModel>
        {
            new KeywordFilterViewModel()
        };

        addFilterKeywordCommand = new RelayCommand(AddFilterKeywordCommandExecute);
        deleteFilterKeywordCommand = new RelayCommand(DeleteFilterKeywordCommandExecute);
        clearFilterCommand = new RelayCommand(ClearFilterCommandExecute);
        applyFilterCommand = new RelayCommand(ApplyFilterCommandExecute);

    }

    public event Action FilterApplied;

    public ICommand AddFilterKeywordCommand => addFilterKeywordCommand;

    public ICommand DeleteFilterKeywordCommand => deleteFilterKeywordCommand;

    public ICommand ClearFilterCommand => clearFilterCommand;

    public ICommand ApplyFilterCommand => applyFilterCommand;

    /// <summary>
    /// Включён ли фильтр по дате
    /// </summary>
    public bool IsDateFilterEnabled
    {
        get => NotifyPropertyGet(() => IsDateFilterEnabled);
        set => NotifyPropertySet(() => IsDateFilterEnabled, value);
    }

    /// <summary>
    /// Упорядоченность последовательности событий
    /// true - от более поздних к более ранним
    /// </summary>
    /// <remarks>
    /// true - значение по умолчанию
    /// </remarks>
    public bool IsEventsOrderDescending
    {
        get => NotifyPropertyGet(() => IsEventsOrderDescending);
        set => NotifyPropertySet(() => IsEventsOrderDescending, value);
    }

    /// <summary>
    /// Фильтр по дате - начало выборки по местному времени
    /// </summary>
    public DateTime FilterStartTimeLocal
    {
        get => NotifyPropertyGet(() => FilterStartTimeLocal);
        set => NotifyPropertySet(() => FilterStartTimeLocal, value);
    }

    /// <summary>
    /// Фильтр по дате - окончание выборки по местному времени
    /// </summary>
    public DateTime FilterEndTimeLocal
    {
        get => NotifyPropertyGet(() => FilterEndTimeLocal);
        set => NotifyPropertySet(() => FilterEndTimeLocal, value);
    }

    /// <summary>
    /// Коллекция ключевых слов для фильтра сообщений
    /// </summary>
    public ObservableCollection<KeywordFilterViewModel> FilterKeywords => filterKeywords;

    public ReceiptsFilterOptions CreateFilterQuery()
    {
        // Null or empty keywords are skipped, so an all-blank list yields an empty array and the
        // keyword filter is reported as off.
        string[] keywords = FilterKeywords
          .Select(keywordVm => keywordVm.FilterKeyword)
          .Where(keyword => !String.IsNullOrEmpty(keyword))
          .ToArray();

        // With the date filter off, descending order is forced regardless of
        // IsEventsOrderDescending. channelsTree is null until SetChannelsTree runs, so calling
        // this earlier throws.
        return new ReceiptsFilterOptions(
          IsDateFilterEnabled,
          FilterStartTimeLocal.ToUniversalTime(),
          FilterEndTimeLocal.ToUniversalTime(),
          !IsDateFilterEnabled || IsEventsOrderDescending,
          keywords.Any(),
          keywords,
          channelsTree.GetCheckedChannelIds()
        );
    }

    /// <summary>
    /// Установка дерева каналов
    /// </summary>
    /// <param name="channelsTree">Дерево каналов</param>
    public void SetChannelsTree(IExtendedTree channelsTree)
    {
        // Each call builds a new controller around the given tree and replaces the previous one.
        this.channelsTree = new ChannelFilterTreeController(pluginConfigReader, channelsTree);
    }

    /// <summary>
    /// Команда добавления ключевого слова в фильтр.
    /// </summary>
    private void AddFilterKeywordCommandExecute(object commandParameter)
    {
        var keywordViewModel = new KeywordFilterViewModel();
        FilterKeywords.Add(keywordViewModel);
    }

    /// <summary>
    /// Команда удаления ключевого слова из фильтра.
    /// </summary>
    /// <param name="commandParameter">Слово для удаления</param>
    private void DeleteFilterKeywordCommandExecute(object commandParameter)
    {
        // Any parameter that is not a KeywordFilterViewModel is ignored; removal can empty the
        // list.
        var keyword = commandParameter as KeywordFilterViewModel;
        if (keyword == null) { return; }

        FilterKeywords.Remove(keyword);
    }

    /// <summary>
    /// Очищение фильтра
    /// </summary>
    private void ClearFilterCommandExecute(object commandParameter)
    {
        // Clearing leaves one blank row rather than an empty list, matching the constructor's
        // starting state.
        FilterKeywords.Clear();
        var keywordViewModel = new KeywordFilterViewModel();
        FilterKeywords.Add(keywordViewModel);
    }

    /// <summary>
    /// Команда применения действий.
    /// </summary>
    private void ApplyFilterCommandExecute(object commandParameter)
    {
        FilterApplied?.Invoke();
    }
}
