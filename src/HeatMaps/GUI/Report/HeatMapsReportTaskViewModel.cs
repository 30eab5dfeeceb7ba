/*
 * Holds the user's heat-map report settings and turns them into search and render inputs. These
 * settings are the hour range, weekdays, colour legend, header and legend toggles, and scale
 * values. FillRequest checks the hour strings and time span and builds a HeatMapSearchCriteria.
 * GetHeatMapReportMultiChannelSettings packs the settings, with the toolset's archive and config
 * readers, into ImageRenderParameters. Setters that affect the query set IsRequestUpdated, and
 * setters that affect the legend set IsColorLegendTypeChanged; nothing in this file clears either
 * flag. Bad input is reported through the ExeptionOccured event as a localized message rather than
 * thrown, and DaysOfWeekCombo must be assigned before FillRequest runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Gardalor.GUI;
using GUISDK;
using HeatMaps.Logic;
using Localization;
using IPluginClientToolSet = Gardalor.IPluginClientToolSet;
using Strings = Localization.Strings;

namespace HeatMaps.GUI.Report
{
    /// <summary>
    /// ViewModel для окна создания отчета - Тепловые карты
    /// </summary>
    [Serializable]
    public class HeatMapsReportSettingsViewModel : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// IPluginClientToolSet
        /// </summary>
        private readonly IPluginClientToolSet _pluginClientToolSet;

        /// <summary>
        /// Генератор изображения
        /// </summary>
        private readonly HeatMapImageGenerator _hmImageGenerator;

        /// <summary>
        /// Размер изображения
        /// </summary>
        private readonly Size _reportSize;

        /// <summary> Часы с -> HoursFrom </summary>
        private string _hoursFromString;

        /// <summary> Часы по -> HoursTo </summary>
        private string _hoursToString;

        /// <summary> Выбранные дни недели </summary>
        private SelectableObjectDayOfWeekItems _daysOfWeekCombo;

        /// <summary> Тип легенды - алгоритм перекраски ImageGenerator </summary>
        private ImageGenerator _colorLegendType;

        /// <summary> Признак отображения шапки на изображении </summary>
        private bool _isShowHeader;

        /// <summary> Признак отображения шкалы на изображении </summary>
        private bool _isShowLegend;
        
        /// <summary> Признак логарифмирования данных </summary>
        private bool _isLogarithmicScale;

        /// <summary> Выбранные дни недели </summary>
        private List<object> _selectedDaysOfWeek;
        
        /// <summary> Признак включения построения отчета </summary>
        private bool _isReportGenerationEnabled;

        /// <summary> минимальное значение шкалы в пикселях</summary>
        private double _minActivityValue;
        #endregion

        #region Events

        /// <summary> Событие исключения </summary>
        public event Action<string> ExeptionOccured;

        #endregion

        #region Construct
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="pluginClientToolSet">ссылка на IPluginClientToolSet</param>
        public HeatMapsReportSettingsViewModel(IPluginClientToolSet pluginClientToolSet)
        {
            // The null check comes before any state is set, so a failed construction leaves no
            // half-built object.
            if (pluginClientToolSet == null)
                throw new ArgumentNullException("pluginClientToolSet");

            // The defaults go through the property setters, so they raise PropertyChanged (no
            // subscribers exist yet). Where a value actually changes, they also set the change
            // flags.
            IsReportGenerationEnabled = true;
            ColorLegendType = ImageGenerator.BlueGreenYellowRed;
            HoursFromString = "0";
            HoursToString = "24";
            IsShowLegend = true;
            IsShowHeader = true;
            // The field already holds false, so this assignment changes nothing and does not set
            // IsColorLegendTypeChanged.
            IsLogarithmicScale = false;
            LogarithmicScaleBase = 3.9;
            // MinActivityValue already holds 0, so the setter's tolerance check skips the
            // assignment and no flag is set.
            MinActivityValue = 0;
            // This is set explicitly so the first request counts as pending even if no
            // query-related setter registered a change.
            IsRequestUpdated = true;

            // The generator is built once from the legend type and log flag as they stand here.
            // Later changes to ColorLegendType or IsLogarithmicScale do not rebuild it in this
            // class.
            _hmImageGenerator = new HeatMapImageGenerator(ColorLegendType, IsLogarithmicScale, 0);
            // The report size is fixed at 800x600 and, being readonly, cannot change after
            // construction.
            _reportSize = new Size { Width = 800, Height = 600 };


            _pluginClientToolSet = pluginClientToolSet;
        }

        #endregion

        #region Interface INotifyPropertyChanged
               
        /// <summary> Событие на изменение свойства </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary> Сгенерировать событие PropertyChanged </summary>
        /// <param name="propertyName"> имя свойства, которое изменилось </param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Флаг, который определяет, дошло ли изменение до виджета канала
        /// </summary>
        public bool IsRequestUpdated { get; set; }

        /// <summary>
        /// Флаг изменения параметров шкалы
        /// </summary>
        public bool IsColorLegendTypeChanged { get; set; }
        
        /// <summary> Описание плагина </summary>
        public string BriefDescriptionText
        {
            get
            {
                return Strings.Plugins.HeatMaps.HeatMapBriefDescriptionText;
            }
        }

        /// <summary> Заголовок секции с дополнительными настройками плагина </summary>
        public string AdditionalSettingsName
        {
            get
            {
                return Strings.Plugins.HeatMaps.HeatMapAdditionalSettingsName;
            }
        }

        /// <summary> Часы с </summary>
        public string HoursFromString
        {
            get
            {
                return _hoursFromString;
            }
            set
            {
                // An unchanged string raises no event and leaves IsRequestUpdated as it was. The
                // string is not parsed here; parsing happens only in FillRequest.
                if (_hoursFromString != value)
                {
                    _hoursFromString = value;
                    IsRequestUpdated = true;
                    OnPropertyChanged("HoursFromString");
                }
            }
        }

        /// <summary> Часы по </summary>
        public string HoursToString
        {
            get
            {
                return _hoursToString;
            }
            set
            {
                if (_hoursToString != value)
                {
                    _hoursToString = value;
                    IsRequestUpdated = true;
                    OnPropertyChanged("HoursToString");
                }
            }
        }

        /// <summary> Выбранные дни недели </summary>
        public SelectableObjectDayOfWeekItems DaysOfWeekCombo
        {
            get { return _daysOfWeekCombo; }
            set
            {
                // The check compares references, so assigning a new collection with identical
                // items still counts as a change and marks the request as updated.
                if (!ReferenceEquals(_daysOfWeekCombo, value))
                {
                    _daysOfWeekCombo = value;
                    IsRequestUpdated = true;
                    OnPropertyChanged("DaysOfWeekList");
                }
            }
        }

        /// <summary> Шаблоны шкалы </summary>
        public List<ImageGenerator> ScaleTemplates
        {
            get
            {
                // A new list of every ImageGenerator value is built on each read, so bindings
                // always see the full enum in declaration order.
                return Enum.GetValues(typeof (ImageGenerator)).Cast<ImageGenerator>().ToList();
            }
        }

        /// <summary> Тип шкалы (алгоритм перекраски) </summary>
        public ImageGenerator ColorLegendType
        {
            get
            {
                return _colorLegendType;
            }
            set
            {
                if (_colorLegendType != value)
                {
                    _colorLegendType = value;
                    // A legend change sets IsColorLegendTypeChanged, not IsRequestUpdated, which
                    // keeps legend redraws separate from a new data query.
                    IsColorLegendTypeChanged = true;
                    OnPropertyChanged("ColorLegendType");
                }
            }
        }

        /// <summary> Признак отображения шапки на изображении </summary>
        public bool IsShowHeader
        {
            get
            {
                return _isShowHeader;
            }
            set
            {
                if (_isShowHeader != value)
                {
                    _isShowHeader = value;
                    OnPropertyChanged("IsShowHeader");
                }
            }
        }

        /// <summary> Признак отображения шкалы на изображении </summary>
        public bool IsShowLegend
        {
            get
            {
                return _isShowLegend;
            }
            set
            {
                if (_isShowLegend != value)
                {
                    _isShowLegend = value;
                    OnPropertyChanged("IsShowLegend");
                }
            }
        }
        
        /// <summary> Признак логарифмирования данных </summary>
        public bool IsLogarithmicScale
        {
            get
            {
                return _isLogarithmicScale;
            }
            set
            {
                if (_isLogarithmicScale != value)
                {
                    _isLogarithmicScale = value;
                    IsColorLegendTypeChanged = true;
                    OnPropertyChanged("IsLogarithmicScale");
                }
            }
        }

        /// <summary> Выбранные дни недели </summary>
        public List<object> SelectedDaysOfWeek
        {
            get { return _selectedDaysOfWeek; }
            set
            {
                // There is no equality check and no PropertyChanged event here: every assignment,
                // even the same list, marks the request as updated. FillRequest reads weekdays
                // from DaysOfWeekCombo, not from this list.
                _selectedDaysOfWeek = value;
                IsRequestUpdated = true;
            }
        }

        /// <summary> Включена ли генерация отчета </summary>
        public bool IsReportGenerationEnabled
        {
            get { return _isReportGenerationEnabled; }
            set
            {
                if (_isReportGenerationEnabled != value)
                {
                    _isReportGenerationEnabled = value;
                    OnPropertyChanged("IsReportGenerationEnabled");
                }
            }
        }

        /// <summary> Логарифм от 0 до 255 </summary>
        public double LogarithmicScaleBase { get; set; }

        /// <summary>
        /// Минимальное значение шкалы
        /// </summary>
        public double MinActivityValue
        {
            get { return _minActivityValue; }
            set
            {
                // Changes of 0.001 or less are ignored. For example, going from 0 to 0.0005 is
                // ignored, while going from 0 to 0.002 is stored and sets
                // IsColorLegendTypeChanged.
                if (Math.Abs(_minActivityValue - value) > 0.001)
                {
                    _minActivityValue = value;
                    IsColorLegendTypeChanged = true;
                    OnPropertyChanged("MinActivityValue");
                }
            }
        }

        /// <summary>
        /// Размер изображения
        /// </summary>
        public Size ReportSize
        {
            get { return _reportSize; }
        }

        /// <summary>
        /// Генератор изображения
        /// </summary>
        public HeatMapImageGenerator HmImageGenerator
        {
            get { return _hmImageGenerator; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Сформировать критерии поиска из настроек
        /// </summary>
        public HeatMapSearchCriteria FillRequest(Guid currentDisplayedChannel, List<Guid> checkedChannels, DateTime startUtc, DateTime endUtc)
        {
            try
            {
                int? hoursFrom = null;
                // An empty string leaves the hour null, meaning no bound. A non-numeric string
                // makes Convert.ToInt32 throw FormatException, which is handled below.
                if (HoursFromString != "")
                    hoursFrom = Convert.ToInt32(HoursFromString);

                int? hoursTo = null;
                if (HoursToString != "")
                    hoursTo = Convert.ToInt32(HoursToString);

                // Comparisons with a null int? are false, so a missing bound passes every check.
                // For example, "" and "8" pass; "10" and "8" fail because hoursTo < hoursFrom; "0"
                // and "25" fail on the upper limit.
                if (hoursFrom < 0 || hoursFrom > 24 || hoursTo < 0 || hoursTo > 24 || hoursTo < hoursFrom)
                {
                    RaiseExeptionOccured(Strings.Plugins.HeatMaps.HeatMapWrongRequestSettings);
                    return null;
                }

                // Equal start and end times are accepted; only a reversed span is rejected.
                if (startUtc > endUtc)
                {
                    RaiseExeptionOccured(Strings.Plugins.HeatMaps.BeginTimeMoreThanFinishTime);
                    return null;
                }

                // ChannelId takes the single displayed channel, while ChannelIds takes the whole
                // checked list. The weekdays come from the combo's selected items.
                return new HeatMapSearchCriteria
                {
                    ChannelId = currentDisplayedChannel,
                    FromTime = startUtc,
                    ToTime = endUtc,
                    StartHour = hoursFrom,
                    EndHour = hoursTo,
                    DaysOfWeek = GetSelectedDaysOfWeek(DaysOfWeekCombo),
                    ChannelIds = checkedChannels
                };
            }
            catch (FormatException ex)
            {
                // Only FormatException is handled. The user gets the same message as for an
                // out-of-range hour, and the exception is logged under the method's name.
                RaiseExeptionOccured(Strings.Plugins.HeatMaps.HeatMapWrongRequestSettings);
                LogHelper.LogException(ex, "FillRequest");
                return null;
            }
        }

        ///<summary>
        /// Преобразовать состав отмеченных дней недели в список
        /// </summary>
        private List<object> GetSelectedDaysOfWeek(SelectableObjectDayOfWeekItems daysOfWeekCombo)
        {
            // Selected days keep the combo's order and are boxed as ints. With the default combo
            // and all days selected, the result is 1,2,3,4,5,6,0.
            return daysOfWeekCombo
                .Where(cbObject => cbObject.IsSelected)
                .Select(cbObject => cbObject.DayOfWeek)
                .Cast<object>()
                .ToList();
        }

        /// <summary>
        /// Возвращает все настройки для создания карты тепловой активности
        /// </summary>
        /// <param name="checkedChannels">Список отмеченных каналов</param>
        public ImageRenderParameters GetHeatMapReportMultiChannelSettings(List<Guid> checkedChannels,
            HeatMapSearchCriteria request, Size reportSize, HeatMapImageGenerator hmImageGenerator)
        {
            // IsDataChanged is always true here. IsLegendChanged copies IsColorLegendTypeChanged,
            // but this method does not clear it. The toolset readers are passed along, so the
            // toolset must remain valid for as long as the parameters are in use.
            return new ImageRenderParameters
            {
                IsShowHeader = IsShowHeader,
                IsShowLegend = IsShowLegend,
                IsDataChanged = true,
                IsLegendChanged = IsColorLegendTypeChanged,
                ColorLegendType = ColorLegendType,
                IsLogarithmicScale = IsLogarithmicScale,
                ScaleMinimum = LogarithmicScaleBase,
                ScaleMaximum = MinActivityValue,
                Ids = checkedChannels,
                Query = request,
                ImageSize = ReportSize,
                Legend = HmImageGenerator,
                ArchiveEventsReader = _pluginClientToolSet.ArchiveEventsReader,
                PluginsConfigReader = _pluginClientToolSet.ConfigReader
            };
        }

        #endregion

        #region Private

        /// <summary>
        /// Обработка события ошибки
        /// </summary>
        /// <param name="message">Описание ошибки</param>
        private void RaiseExeptionOccured(string message)
        {
            // The event delegate is copied before the null check so that an unsubscribe on another
            // thread cannot null it between the check and the call.
            Action<string> tmp = ExeptionOccured;
            if (tmp != null)
            {
                tmp(message);
            }
        }

        #endregion
    }

    /// <summary>
    /// Объект дня недели для ComboboxWithCheckBoxes
    /// </summary>
    [Serializable]
    public class SelectableObjectDayOfWeek : ComboWithCheckBoxesItem
    {
        /// <summary>
        /// День недели, 0 - воскресенье
        /// </summary>
        public int DayOfWeek { get; set; }
        /// <summary>
        /// Название дня недели
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Краткое название дня недели
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Each read builds a new collection with every day selected. Day names come from the
        /// current localization culture.
        /// </summary>
        public static SelectableObjectDayOfWeekItems DefaultDaysOfWeekCombo
        {
            get
            {
                CultureInfo cultureInfo = LocalizationManager.Instance.CurrentLanguage;

                var combo = new SelectableObjectDayOfWeekItems();
                // DayNames index 0 is Sunday, so indices 1 to 6 add Monday through Saturday first,
                // and Sunday is appended last. This makes the list start on Monday while DayOfWeek
                // keeps Sunday as 0.
                for (int i = 1; i < 7; i++)
                {
                    combo.Add(new SelectableObjectDayOfWeek(i, true, cultureInfo.DateTimeFormat.DayNames[i], cultureInfo.DateTimeFormat.AbbreviatedDayNames[i]));
                }
                combo.Add(new SelectableObjectDayOfWeek(0, true, cultureInfo.DateTimeFormat.DayNames[0], cultureInfo.DateTimeFormat.AbbreviatedDayNames[0]));

                return combo;
            }
        }

        /// <summary>
        /// The full name is passed to the base item as its display text, and is also stored in
        /// Name; ShortName is used only by the collection's ToString.
        /// </summary>
        public SelectableObjectDayOfWeek(int dayOfWeek, bool isSelected, string name, string shortName)
            : base(name)
        {
            IsSelected = isSelected;
            DayOfWeek = dayOfWeek;
            Name = name;
            ShortName = shortName;
        }
    }

    /// <summary>
    /// Список объектов SelectableObjectDayOfWeek
    /// </summary>
    public class SelectableObjectDayOfWeekItems : System.Collections.ObjectModel.ObservableCollection<SelectableObjectDayOfWeek>
    {
        /// <summary>
        /// Строчное представление списка
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Short names of the selected days are joined with commas, and the trailing comma is
            // trimmed. For example, in an English culture with Monday and Tuesday selected the
            // result is "Mon,Tue"; with nothing selected it is an empty string.
            var strBuilder = new StringBuilder();
            foreach (var item in Items)
            {
                if (item.IsSelected)
                {
                    strBuilder.Append(item.ShortName);
                    strBuilder.Append(',');
                }
            }
            return strBuilder.ToString().TrimEnd(',');
        }
    }
}
