/*
 * View model for the heat map report settings. The constructor fills in defaults for appearance,
 * scale, normalization, period and the half-hour time-of-day bounds. Setters for time bounds,
 * days, period and the days text rebuild the HeatmapText help sentence. Setters for color scheme,
 * scale and minimum activity set IsColorLegendTypeChanged. FillRequest checks the period, parses
 * the "hours:minutes" bounds into a HeatMapRequest and raises SettingsWasChanged, or raises
 * ExeptionOccured instead. GetHeatMapReportMultiChannelSettings copies the current settings,
 * together with readers from the tool set, into a new settings object.
 */
namespace HeatMaps.GUI.Report
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Linq;

    using Gardalor;
    using Gardalor.Events;

    using GUISDK;
    using GUISDK.Helpers;

    using HeatMaps.Common;

    using Localization;

    [Serializable]
    [GardalorSerializable]
    public class HeatMapsReportSettingsViewModel : BaseViewModel
    {
        private readonly IPluginClientToolSet _pluginClientToolSet;

        public HeatMapsReportSettingsViewModel(IPluginClientToolSet pluginClientToolSet)
        {
            // The tool set is required later by GetHeatMapReportMultiChannelSettings for its
            // archive and config readers.
            if (pluginClientToolSet == null)
            {
                throw new ArgumentNullException(nameof(pluginClientToolSet));
            }

            this.IsReportGenerationEnabled = true;
            this.ColorLegendType = ImageColorScheme.Colored;
            this.Opacity = OpacityTypes.Opacity80;
            this.IsShowLegend = true;
            this.IsShowHeader = true;
            this.ScaleType = Scale.Linear;
            this.LogarithmicScaleBase = 3.9;
            this.MinActivityValue = 0;
            this.IsRequestUpdated = true;
            
            //how many days of statistics should affect the color of the heatmap
            this.NormMode = NormMode.TwoDays;
                
            // The EndPeriod setter already calls ChangeHelpText, which creates HeatmapText on
            // first use. At that point the time bounds are still null and render as empty text.
            this.EndPeriod = DateTime.Now;
            // DateTime.Now is read twice, so the default start is about one minute before the end.
            this.StartPeriod = DateTime.Now.AddMinutes(-1);
            // Built once from the initial color scheme, scale and opacity. The property is
            // get-only and not reassigned in this class, so later setting changes do not rebuild
            // it.
            this.HmImageGenerator = new HeatMapImageGenerator(this.ColorLegendType, this.ScaleType, OpacityConverter.GetOpacityValue(this.Opacity), 0.0);
            this.ReportSize = new Size() { Width = 800, Height = 600 };
            this._pluginClientToolSet = pluginClientToolSet;
            
            this.TimeValues = new ObservableCollection<String>(ReportHelper.GetHalfHourTimes());
            // First and Last throw if the list is empty. Each assignment goes through a setter
            // that marks the request as updated and rebuilds the help text.
            this.TimeMinValue = this.TimeValues.First();
            this.TimeMaxValue = this.TimeValues.Last();
            this.ChangeHelpText();
        }


        /// <summary>
        /// Перезапрашивались ли уже запросы от сервера
        /// </summary>
        public bool IsRequestUpdated { get; set; }

        public bool IsColorLegendTypeChanged { get; set; }

        /// <summary>
        /// Основание логарифма
        /// </summary>
        public double LogarithmicScaleBase { get; set; }

        /// <summary>
        /// Размер региона карты
        /// </summary>
        public Size ReportSize { get; }
        public HeatMapImageGenerator HmImageGenerator { get; }
        /// <summary>
        /// Each access builds a new list from the enum's values, for binding as combo box items.
        /// </summary>
        public List<ImageColorScheme> ScaleTemplates => Enum.GetValues(typeof(ImageColorScheme)).Cast<ImageColorScheme>().ToList();

        public List<OpacityTypes> Opacities => Enum.GetValues(typeof(OpacityTypes)).Cast<OpacityTypes>().ToList();

        public List<Scale> Scales => Enum.GetValues(typeof(Scale)).Cast<Scale>().ToList();
        
        public List<NormMode> NormModes => Enum.GetValues(typeof(NormMode)).Cast<NormMode>().ToList();

        public ObservableCollection<String> TimeValues
        {
            get => this.NotifyPropertyGet(() => this.TimeValues);
            set => this.NotifyPropertySet(() => this.TimeValues, value);
        }

        /// <summary>
        /// Splits on ':', so "08:30" gives ["08","30"], hours 8 and minutes 30. A non-numeric part
        /// makes int.Parse throw FormatException.
        /// </summary>
        public int TimeMinHours => int.Parse(this.TimeMinValue.Split(':')[0]);

        public int TimeMinMinutes => int.Parse(this.TimeMinValue.Split(':')[1]);

        public int TimeMaxHours => int.Parse(this.TimeMaxValue.Split(':')[0]);

        public int TimeMaxMinutes => int.Parse(this.TimeMaxValue.Split(':')[1]);


        public string TimeMinValue
        {
            get => this.NotifyPropertyGet(() => this.TimeMinValue);
            set
            {
                // The value is stored before the help text is rebuilt, so the rebuilt text shows
                // the new bound.
                this.NotifyPropertySet(() => this.TimeMinValue, value);
                this.IsRequestUpdated = true;
                this.ChangeHelpText();
            }
        }
        public string TimeMaxValue
        {
            get => this.NotifyPropertyGet(() => this.TimeMaxValue);
            set
            {
                this.NotifyPropertySet(() => this.TimeMaxValue, value);
                this.IsRequestUpdated = true;
                this.ChangeHelpText();
            }
        }

        public SelectableObjectDayOfWeekItems DaysOfWeekCombo
        {
            get => this.NotifyPropertyGet(() => this.DaysOfWeekCombo);
            set
            {
                this.NotifyPropertySet(() => this.DaysOfWeekCombo, value);
                this.IsRequestUpdated = true;
                this.ChangeHelpText();
            }
        }

        public ImageColorScheme ColorLegendType
        {
            get => this.NotifyPropertyGet(() => this.ColorLegendType);
            set
            {
                this.NotifyPropertySet(() => this.ColorLegendType, value);
                // Carried into the multi-channel settings. Nothing in this class sets it back to
                // false.
                this.IsColorLegendTypeChanged = true;
            }
        }

        public OpacityTypes Opacity
        {
            get => this.NotifyPropertyGet(() => this.Opacity);
            set => this.NotifyPropertySet(() => this.Opacity, value);
        }

        public bool IsShowHeader
        {
            get => this.NotifyPropertyGet(() => this.IsShowHeader);
            set => this.NotifyPropertySet(() => this.IsShowHeader, value);
        }

        public bool IsShowLegend
        {
            get => this.NotifyPropertyGet(() => this.IsShowLegend);
            set => this.NotifyPropertySet(() => this.IsShowLegend, value);
        }

        public Scale ScaleType
        {
            get => this.NotifyPropertyGet(() => this.ScaleType);
            set
            {
                this.IsColorLegendTypeChanged = true;
                this.NotifyPropertySet(() => this.ScaleType, value);
            }
        }

        public bool IsReportGenerationEnabled
        {
            get => this.NotifyPropertyGet(() => this.IsReportGenerationEnabled);
            set => this.NotifyPropertySet(() => this.IsReportGenerationEnabled, value);
        }

        public double MinActivityValue
        {
            get => this.NotifyPropertyGet(() => this.MinActivityValue);
            set
            {
                this.IsColorLegendTypeChanged = true;
                this.NotifyPropertySet(() => this.MinActivityValue, value);
            }
        }

        public NormMode NormMode
        {
            get => this.NotifyPropertyGet(() => this.NormMode);
            set => this.NotifyPropertySet(() => this.NormMode, value);
        }

        public ObservableCollection<ExtendedText> HeatmapText
        {
            get => this.NotifyPropertyGet(() => this.HeatmapText);
            set => this.NotifyPropertySet(() => this.HeatmapText, value);
        }

        public string DayOfWeeksText
        {
            get => this.NotifyPropertyGet(() => this.DayOfWeeksText);
            set
            {
                this.NotifyPropertySet(() => this.DayOfWeeksText, value);
                this.ChangeHelpText();
            }
        }

        public DateTime StartPeriod
        {
            get => this.NotifyPropertyGet(() => this.StartPeriod);
            set
            {
                // Rebuilds the help text but, unlike the time and day setters, leaves
                // IsRequestUpdated unchanged.
                this.NotifyPropertySet(() => this.StartPeriod, value);
                this.ChangeHelpText();
            }
        }

        /// <summary>
        /// Raised by FillRequest only after a request has been built.
        /// </summary>
        public event Action<HeatMapsReportSettingsViewModel> SettingsWasChanged;

        public DateTime EndPeriod
        {
            get => this.NotifyPropertyGet(() => this.EndPeriod);
            set
            {
                this.NotifyPropertySet(() => this.EndPeriod, value);
                this.ChangeHelpText();
            }
        }

        public event Action<String> ExeptionOccured;

        /// <summary>
        /// Copies the view model's display settings, its own ReportSize and HmImageGenerator, and
        /// the given channels and request into a new settings object. The channel name is always
        /// shown.
        /// </summary>
        public HeatMapReportMultiChannelSettings GetHeatMapReportMultiChannelSettings(
            List<Guid> checkedChannels,
            HeatMapRequest request,
            Size reportSize,
            HeatMapImageGenerator hmImageGenerator)
        {
            var result = new HeatMapReportMultiChannelSettings();
            result.SetIsShowHeader(this.IsShowHeader);
            result.SetIsShowLegend(this.IsShowLegend);
            result.SetIsShowChannelName(true);
            result.SetIsColorLegendChanged(this.IsColorLegendTypeChanged);
            result.SetColorLegend(this.ColorLegendType);
            result.SetOpacity(this.Opacity);
            result.SetScale(this.ScaleType);
            result.SetLogarithmicBase(this.LogarithmicScaleBase);
            result.SetMinActivityValue(this.MinActivityValue);
            result.SetCheckedChannels(checkedChannels);
            result.SetHeatMapRequest(request);
            result.SetReportSize(this.ReportSize);
            result.SetHmImageGenerator(this.HmImageGenerator);
            result.SetArchiveEventsReader(this._pluginClientToolSet.ArchiveEventsReader);
            result.SetConfigReader(this._pluginClientToolSet.ConfigReader);
            result.SetNormMode(this.NormMode);
            return result;
        }

        public HeatMapRequest FillRequest(Guid currentDisplayedChannel, List<Guid> checkedChannels, DateTime startUtc, DateTime endUtc)
        {
            try
            {
                // Only a start strictly after the end is rejected; an equal start and end pass
                // through. On rejection subscribers get the localized message and the caller gets
                // null.
                if (startUtc > endUtc)
                {
                    this.RaiseExeptionOccured(Strings.Plugins.HeatMaps.BeginTimeMoreThanFinishTime);
                    return null;
                }

                // Dates and channels come from the arguments. The time-of-day window and the days
                // come from this view model, so a malformed time bound is parsed here.
                var r = new HeatMapRequest
                            {
                                ChannelId = currentDisplayedChannel,
                                StartTimeUtc = startUtc,
                                EndTimeUtc = endUtc,
                                TimeStartHours = this.TimeMinHours,
                                TimeEndHours = this.TimeMaxHours,
                                TimeStartMinutes = this.TimeMinMinutes,
                                TimeEndMinutes = this.TimeMaxMinutes,
                                DayOfWeek = ReportHelper.GetSelectedDays(this.DaysOfWeekCombo),
                                CheckedChannels = checkedChannels
                            };
                this.SettingsWasChanged?.Invoke(this);
                return r;
            }
            catch (FormatException e)
            {
                this.RaiseExeptionOccured(Strings.Plugins.HeatMaps.HeatMapWrongRequestSettings);
                ErrorLogger.AddToLog(e, nameof(FillRequest));
                return null;
            }
        }

        private void ChangeHelpText()
        {
            if (this.HeatmapText == null)
            {
                // Created lazily, because the first call can come from a property setter during
                // construction.
                this.HeatmapText = new ComboWithCheckBoxesItems<ExtendedText>();
            }

            // Clearing and re-adding replaces the whole sentence on every call. Localized
            // fragments alternate with bold values for the dates, days and time bounds.
            this.HeatmapText.Clear();
            this.HeatmapText.Add(new ExtendedText(Strings.Plugins.HeatMaps.GUI.Report.HeatMapText1));
            this.HeatmapText.Add(
                new ExtendedText($" {this.StartPeriod.ToShortDateString()} ", TextType.BoldFont));
            this.HeatmapText.Add(new ExtendedText(Strings.Plugins.HeatMaps.GUI.Report.HeatMapText2));
            this.HeatmapText.Add(
                new ExtendedText($" {this.EndPeriod.ToShortDateString()}", TextType.BoldFont));
            this.HeatmapText.Add(new ExtendedText(Strings.Plugins.HeatMaps.GUI.Report.HeatMapText3));
            this.HeatmapText.Add(
                new ExtendedText($" {this.DaysOfWeekCombo ?.ToString()}", TextType.BoldFont));
            this.HeatmapText.Add(new ExtendedText(Strings.Plugins.HeatMaps.GUI.Report.HeatMapText4));
            this.HeatmapText.Add(new ExtendedText($" {this.TimeMinValue} ", TextType.BoldFont));
            this.HeatmapText.Add(new ExtendedText(Strings.Plugins.HeatMaps.GUI.Report.HeatMapText5));
            this.HeatmapText.Add(new ExtendedText($" {this.TimeMaxValue}", TextType.BoldFont));
            this.HeatmapText.Add(new ExtendedText(".", TextType.TabOrSpace));
        }

        private void RaiseExeptionOccured(string message)
        {
            // With no subscribers the message is dropped.
            this.ExeptionOccured?.Invoke(message);
        }
    }
}
