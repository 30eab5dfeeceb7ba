/*
 * Builds a visitor statistics report from face recognition data. The settings control supplies
 * search options, and the time window is snapped to the chosen step in local time. A build command
 * then goes to the first selected channel, and the channel is polled every five seconds until the
 * server stops building. The charts are then drawn on the UI thread. If the build is cancelled,
 * the same command is resent with its last argument set to true. A database change recreates the
 * settings and presentation controls, and export writes the last result to CSV using the stored
 * start time and step.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.DataVisualization;
using System.Windows.Controls.DataVisualization.Charting;
using Gardalor;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using FaceRecognition.Client.Common;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using GUISDK.Helpers;
using GUISDK.Reports;
using Localization;
using Strings = Localization.Strings;
using Microsoft.Win32;
using Style = System.Windows.Style;

namespace FaceRecognition.Client.Report.VisitorReport
{
    [ReportLocalizedName("Plugins.FaceRecognitionVisitorStatistics.PluginName")]
    [ReportAttachToPlugin(PluginIdString)]
    internal sealed class VisitorsReport : BasePluginReport<VisitorsReportSearchOptions>
    {
        /// <summary>
        /// Both the ReportAttachToPlugin attribute and PluginId use this value, so they always
        /// refer to the same plugin. It must stay a valid Guid string, or Guid.Parse in PluginId
        /// throws.
        /// </summary>
        private const string PluginIdString = "BB3B38A2-22D4-41B1-A577-32F2CF109F2B";
        /// <summary>
        /// This is the pause between status requests while the server builds. It blocks the
        /// background build thread, so a cancel is only noticed on the next loop pass, up to five
        /// seconds later.
        /// </summary>
        private const int PingDelayMs = 5000;
        /// <summary>
        /// These resource keys are looked up on the presentation control when charts are drawn. A
        /// missing key, or a resource of the wrong type, fails the redraw.
        /// </summary>
        private const string UniqueColumnSeriesStyleString = "UniqueColumnSeriesStyle";
        private const string TotalColumnSeriesStyleString = "TotalColumnSeriesStyle";
        private const string ChartPaletteAgeString = "ChartPaletteAge";
        private const string ChartPaletteGenderString = "ChartPaletteGender";
        private const string ChartPaletteEmotionString = "ChartPaletteEmotion";
        private VisitorCounterReportPresentation _visitorReportPresentation;
        private VisitorReportSettings _visitorReportSettings;
        private IPluginClientToolSet _pluginClientToolSet;
        private IFaceContext _faceContext;
        /// <summary>
        /// Set from every server response during a build and read later by export, so export always
        /// uses the most recent response.
        /// </summary>
        private BuildVisitorReportCommandResult _result;
        /// <summary>
        /// The step and interval are fixed at normalization time. The chart factory and the CSV
        /// export both read them, so both bucket the data the same way.
        /// </summary>
        private SelectedTimeStep _selectedTimeStep;
        private TimeSpan _intervalTimeSpan;
        private VisitorsReportChartFactory _visitorsReportChartFactory;

        /// <summary>
        /// These hold the snapped and extended window from NormalizeStartAndEndTime, not the raw
        /// times from the options. The command, the charts and the export all use these values.
        /// </summary>
        private DateTime _startTimeUtc;
        private DateTime _endTimeUtc;

        public override Guid PluginId => Guid.Parse(PluginIdString);

        public override bool IsReportContentScrollDisabled => true;

        /// <summary>
        /// Only the settings events are unhooked. CreateSettingsReport calls this before replacing
        /// the settings control, so a discarded control can no longer call into this report. The
        /// null check covers the first call, made from Initialize.
        /// </summary>
        public override void Dispose()
        {
            if (_visitorReportSettings != null)
            {
                _visitorReportSettings.ReportExported -= OnReportExported;
                _visitorReportSettings.ReportChanging -= Reinitialize;
            }
        }

        public override object GetPresentationControl()
        {
            return _visitorReportPresentation;
        }

        public override object GetSettingsControl()
        {
            return _visitorReportSettings;
        }

        public override void Initialize(IPluginClientToolSet pluginClientToolSet,
            IPluginReportSettings pluginReportSettings, IFullScreenController fullScreenController)
        {
            _pluginClientToolSet = pluginClientToolSet;
            // The first context uses the visitor statistics id and Guid.Empty. Reinitialize later
            // replaces it with a context for the database chosen in the settings.
            _faceContext = FaceContext.Create(ClientFaceUtils.VisitorStatisticsId, _pluginClientToolSet, Guid.Empty);
            CreateSettingsReport();
        }

        protected override VisitorsReportSearchOptions CreateReportState()
        {
            return _visitorReportSettings.GetSearchOptions();
        }

        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            // Hiding the charts first means that stale results from an earlier build are never
            // shown, whether the new input proves invalid or a new build starts.
            HideVisitorReportPresentation();
            string warnMessage;
            if (_visitorReportSettings.AreInputParamsInvalid(out warnMessage))
            {
                exception = new ReportBuildingException(warnMessage);
                return true;
            }

            exception = null;
            return false;
        }

        protected override void BuildReportInBackgroundThread(VisitorsReportSearchOptions pluginReportState,
            IReportBuildingContext reportBuildingContext)
        {
            // Must run before BuildReport, which reads the normalized fields rather than the raw
            // times in the options.
            NormalizeStartAndEndTime(pluginReportState);
            BuildReport(pluginReportState, reportBuildingContext);
        }

        private void CreateSettingsReport()
        {
            Dispose();
            _visitorReportPresentation = new VisitorCounterReportPresentation();
            _visitorReportSettings = new VisitorReportSettings();
            _visitorReportSettings.Initialize(_faceContext);
            _visitorReportSettings.InitializeChannelTree();
            _visitorReportSettings.ReportExported += OnReportExported;
            _visitorReportSettings.ReportChanging += Reinitialize;
            HideVisitorReportPresentation();
        }

        private void HideVisitorReportPresentation()
        {
            GUISDK.Helpers.Invoking.InvokeIfRequired(() =>
            {
                _visitorReportPresentation.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Times are truncated in local time so that buckets line up with local hour, day or month
        /// boundaries, and are then converted back to UTC. Week is truncated to midnight like Day,
        /// not to the start of a week. Any other step leaves the times unchanged apart from the
        /// extension by one interval.
        /// </summary>
        private void NormalizeStartAndEndTime(VisitorsReportSearchOptions pluginReportState)
        {
            _startTimeUtc = pluginReportState.StartTimeUtc;
            _endTimeUtc = pluginReportState.EndTimeUtc;
            _selectedTimeStep = pluginReportState.SelectedTimeIndex;
            _intervalTimeSpan = ClientFaceUtils.UpdateSelectedTimeStepAndInterval(pluginReportState.SelectedTimeIndex);

            var startTimeLocal = _startTimeUtc.ToLocalTime();
            var endTimeLocal = _endTimeUtc.ToLocalTime();
            switch (_selectedTimeStep)
            {
                case SelectedTimeStep.Hour:
                    // The new DateTime has Unspecified kind, and ToUniversalTime treats
                    // Unspecified as local, so the conversion back to UTC is correct. For example,
                    // 10:25 becomes 10:00.
                    startTimeLocal = new DateTime(startTimeLocal.Year, startTimeLocal.Month, startTimeLocal.Day,
                        startTimeLocal.Hour, 0, 0);
                    endTimeLocal = new DateTime(endTimeLocal.Year, endTimeLocal.Month, endTimeLocal.Day,
                        endTimeLocal.Hour, 0, 0);
                    break;
                case SelectedTimeStep.Day:
                case SelectedTimeStep.Week:
                    startTimeLocal = new DateTime(startTimeLocal.Year, startTimeLocal.Month, startTimeLocal.Day);
                    endTimeLocal = new DateTime(endTimeLocal.Year, endTimeLocal.Month, endTimeLocal.Day);
                    break;
                case SelectedTimeStep.Month:
                    startTimeLocal = new DateTime(startTimeLocal.Year, startTimeLocal.Month, 1);
                    endTimeLocal = new DateTime(endTimeLocal.Year, endTimeLocal.Month, 1);
                    break;
            }

            // Extends the end by one interval so that the bucket holding the original end is fully
            // covered. With an hourly step and a one-hour interval, an end of 13:40 becomes 13:00
            // and then 14:00.
            endTimeLocal += _intervalTimeSpan;
            _startTimeUtc = startTimeLocal.ToUniversalTime();
            _endTimeUtc = endTimeLocal.ToUniversalTime();
        }

        private void BuildReport(VisitorsReportSearchOptions pluginReportState,
            IReportBuildingContext reportBuildingContext)
        {
            var selectedChannels = pluginReportState.SelectedChannels;
            var selectedAgeRanges = pluginReportState.SelectedAgeRanges;
            var selectedGender = pluginReportState.SelectedGender;
            var selectedEmotions = pluginReportState.SelectedEmotions;

            var selectedGroups = pluginReportState.SelectedGroups;

            // Each build gets a fresh id, which the server echoes back. The check below uses it to
            // tell whether a response belongs to this build.
            var reportId = Guid.NewGuid();
            var buildReportCommand = new BuildVisitorReportCommand(_startTimeUtc, _endTimeUtc,
                selectedChannels, _selectedTimeStep, selectedAgeRanges, selectedGender,
                selectedEmotions, selectedGroups, reportId, false);
            RaiseProgressChangedSync(0);

            // Only the first selected channel receives the command, so an empty selection throws
            // here. The reply is taken from the returned map by that channel's id.
            var channelId = selectedChannels[0];
            var destination = new List<Guid> {channelId};
            var result = _pluginClientToolSet.SendChannelsCommand(PluginId, destination, buildReportCommand)[channelId];
            // A null reply is treated as a disconnected server. The build still completes as a
            // success, so the progress UI closes with no charts shown.
            if (result == null)
            {
                var warnMessage = Strings.GUI.AutoUpdate.ServerDisconnected;
                ShowInfo(_visitorReportPresentation.PresentationControl, warnMessage);
                RaiseSuccesCompletedSync();
                return;
            }

            _result = result as BuildVisitorReportCommandResult;
            if (_result == null)
            {
                var warnMessage = Strings.FaceRecognitionPlugin.Reports.ServerResponseNotCorrect;
                ShowInfo(_visitorReportPresentation.PresentationControl, warnMessage);
                RaiseSuccesCompletedSync();
                return;
            }

            // A different id means the server answered for another build, so nothing is drawn.
            if (_result.ReporId != reportId)
            {
                var warnMessage = Strings.FaceRecognitionPlugin.Reports.ServerIsBusy;
                ShowInfo(_visitorReportPresentation.PresentationControl, warnMessage);
                RaiseSuccesCompletedSync();
                return;
            }

            try
            {
                GetReportDataAndDrawCharts(pluginReportState, reportBuildingContext, buildReportCommand);
            }
            catch (OperationCanceledException)
            {
                buildReportCommand = new BuildVisitorReportCommand(_startTimeUtc, _endTimeUtc,
                    selectedChannels, _selectedTimeStep, selectedAgeRanges, selectedGender,
                    selectedEmotions, selectedGroups, reportId, true);
                _pluginClientToolSet.SendChannelsCommand(PluginId, destination, buildReportCommand);
            }
        }

        private void GetReportDataAndDrawCharts(VisitorsReportSearchOptions pluginReportState, IReportBuildingContext reportBuildingContext, BuildVisitorReportCommand buildVisitorReportCommand)
        {
            var channelId = pluginReportState.SelectedChannels[0];
            var destination = new List<Guid> {channelId};
            // Each pass reports progress, checks for cancellation and resends the identical
            // command to fetch fresh status. If the first reply already shows the build finished,
            // the loop is skipped and the charts are drawn at once.
            while (_result.IsReportBuildingExecuting)
            {
                RaiseProgressChangedSync(_result.CurrentProgress);
                reportBuildingContext.ThrowIfCancellationRequested();

                var result =
                    _pluginClientToolSet.SendChannelsCommand(PluginId, destination, buildVisitorReportCommand)[
                        channelId];
                _result = (BuildVisitorReportCommandResult) result;
                System.Threading.Thread.Sleep(PingDelayMs);
            }

            RaiseProgressChangedSync(100);
            // Charts and controls must be changed on the UI thread. Export is enabled only after a
            // result has been drawn.
            reportBuildingContext.InvokeUiSync(() =>
            {
                RedrawChart(_result, _startTimeUtc, _endTimeUtc,
                    pluginReportState);
                _visitorReportSettings.ExportButton.IsEnabled = true;
                RaiseSuccesCompletedSync();
                _visitorReportPresentation.Visibility = Visibility.Visible;
            });
        }

        private void RedrawChart(BuildVisitorReportCommandResult result, DateTime startTimeUtc, DateTime endTimeUtc,
            VisitorsReportSearchOptions pluginReportState)
        {
            // Clearing the old series first stops repeated builds from stacking columns on the
            // chart.
            _visitorReportPresentation.Series.SeriesDefinitions.Clear();
            Style uniqueColumnSeriesStyle = FindResource<Style>(UniqueColumnSeriesStyleString);
            Style totalColumnSeriesStyle = FindResource<Style>(TotalColumnSeriesStyleString);

            var ageChartPalette = FindResource<ResourceDictionaryCollection>(ChartPaletteAgeString);
            var genderChartPalette = FindResource<ResourceDictionaryCollection>(ChartPaletteGenderString);
            var emotionChartPalette = FindResource<ResourceDictionaryCollection>(ChartPaletteEmotionString);

            _visitorsReportChartFactory = new VisitorsReportChartFactory(result, _selectedTimeStep, _intervalTimeSpan,
                startTimeUtc);
            var reportData = _visitorsReportChartFactory.CreateVisitorsReportItems();
            // Each bucket gets at least 22 pixels, so 24 hourly buckets give a minimum width of
            // 528.
            _visitorReportPresentation.VisitorsChart.MinWidth = reportData.Count * 22;

            var columnSeriesTotal = new SeriesDefinition
            {
                IndependentValuePath = "PlotTime",
                DependentValuePath = "VisitorsCountWithoutUnique",
                ItemsSource = reportData,
                Title = Strings.Plugins.QueueCounter.GUI.Report.AggregatedData,
                DataPointStyle = totalColumnSeriesStyle
            };

            var columnSeriesUnique = new SeriesDefinition
            {
                IndependentValuePath = "PlotTime",
                DependentValuePath = "UniqueVisitorsCount",
                ItemsSource = reportData,
                Title = Strings.Plugins.QueueCounter.GUI.Report.AggregatedData,
                DataPointStyle = uniqueColumnSeriesStyle
            };

            // The two series share the same items, and the order they are added sets the order
            // they are drawn in.
            _visitorReportPresentation.Series.SeriesDefinitions.Add(columnSeriesUnique);
            _visitorReportPresentation.Series.SeriesDefinitions.Add(columnSeriesTotal);


            var visitorsChartVm = _visitorsReportChartFactory.CreateVisitorsChartVm(pluginReportState, startTimeUtc,
                endTimeUtc);
            _visitorReportPresentation.DataContext = visitorsChartVm;

            // The six pie charts show unique visitors and all visitors by age, gender and emotion.
            // They must be built after the factory assignment above, because each helper uses that
            // factory.
            CreateUniqueAgePieChart(result, ageChartPalette);
            CreateUniqueGenderPieChart(result, genderChartPalette);
            CreateUniqueEmotionPieChart(result, emotionChartPalette);
            CreateAgePieChart(result, ageChartPalette);
            CreateGenderPieChart(result, genderChartPalette);
            CreateEmotionPieChart(result, emotionChartPalette);
        }

        /// <summary>
        /// Each pie helper builds a legend view model from one count collection of the result, with
        /// the brushes matching that category, and sets the palette on the pie.
        /// </summary>
        private void CreateUniqueAgePieChart(BuildVisitorReportCommandResult result,
            ResourceDictionaryCollection pallete)
        {
            var ageNameByItemSourceDictionary = result.UniqueAgeCounts;
            _visitorReportPresentation.UniquePieChartAge.DataContext =
                _visitorsReportChartFactory.CreatePieChartWithLegendVm(ageNameByItemSourceDictionary,
                    Strings.FaceRecognitionPlugin.Reports.Age,
                    VisitorsReportChartFactory.AgeBrushes);
            _visitorReportPresentation.UniquePieChartAge.PieChart.Palette = pallete;
        }

        private void CreateUniqueGenderPieChart(BuildVisitorReportCommandResult result,
            ResourceDictionaryCollection pallete)
        {
            var genderNameByItemSourceDictionary = result.UniqueGenderCounts;
            _visitorReportPresentation.UniquePieChartGender.DataContext =
                _visitorsReportChartFactory.CreatePieChartWithLegendVm(genderNameByItemSourceDictionary,
                    Strings.FaceRecognitionPlugin.Reports.Gender,
                    VisitorsReportChartFactory.GenderBrushes);
            _visitorReportPresentation.UniquePieChartGender.PieChart.Palette = pallete;
        }

        private void CreateGenderPieChart(BuildVisitorReportCommandResult result,
            ResourceDictionaryCollection pallete)
        {
            var genderNameByItemSourceDictionary = result.GenderCounts;
            _visitorReportPresentation.PieChartGender.DataContext =
                _visitorsReportChartFactory.CreatePieChartWithLegendVm(genderNameByItemSourceDictionary,
                    Strings.FaceRecognitionPlugin.Reports.Gender,
                    VisitorsReportChartFactory.GenderBrushes);
            _visitorReportPresentation.PieChartGender.PieChart.Palette = pallete;
        }

        private void CreateAgePieChart(BuildVisitorReportCommandResult result,
            ResourceDictionaryCollection pallete)
        {
            var ageNameByItemSourceDictionary = result.AgeCounts;
            _visitorReportPresentation.PieChartAge.DataContext =
                _visitorsReportChartFactory.CreatePieChartWithLegendVm(ageNameByItemSourceDictionary,
                    Strings.FaceRecognitionPlugin.Reports.Age,
                    VisitorsReportChartFactory.AgeBrushes);
            _visitorReportPresentation.PieChartAge.PieChart.Palette = pallete;
        }

        private void CreateUniqueEmotionPieChart(BuildVisitorReportCommandResult result,
            ResourceDictionaryCollection pallete)
        {
            var nameByItemSourceDictionary = result.UniqueEmotionCounts;
            _visitorReportPresentation.UniquePieChartEmotion.DataContext =
                _visitorsReportChartFactory.CreatePieChartWithLegendVm(nameByItemSourceDictionary,
                    Strings.FaceRecognitionPlugin.Reports.Emotions,
                    VisitorsReportChartFactory.EmotionBrushes);
            _visitorReportPresentation.UniquePieChartEmotion.PieChart.Palette = pallete;
        }

        private void CreateEmotionPieChart(BuildVisitorReportCommandResult result,
            ResourceDictionaryCollection pallete)
        {
            var nameByItemSourceDictionary = result.EmotionCounts;
            _visitorReportPresentation.PieChartEmotion.DataContext =
                _visitorsReportChartFactory.CreatePieChartWithLegendVm(nameByItemSourceDictionary,
                    Strings.FaceRecognitionPlugin.Reports.Emotions,
                    VisitorsReportChartFactory.EmotionBrushes);
            _visitorReportPresentation.PieChartEmotion.PieChart.Palette = pallete;
        }

        /// <summary>
        /// Because of the as cast, a resource of the wrong type also becomes null. That case throws
        /// with the key in the message instead of failing later.
        /// </summary>
        private T FindResource<T>(string resourceName) where T : class
        {
            var resource = _visitorReportPresentation.FindResource(resourceName) as T;
            if (resource == null)
            {
                throw new NullReferenceException($"RedrawChart: {resourceName} not found!");
            }

            return resource;
        }

        private void OnReportExported()
        {
            try
            {
                // Export does nothing until a response has been stored. Any failure in the dialog
                // or the export is shown as a save-failure message.
                if (_result == null) return;
                var mainWindow = AncestorHelper.FindActiveWindow();
                var dialog = new SaveFileDialog
                {
                    FileName = "Report",
                    Filter = "CSV documents (*.csv)|*.csv"
                };
                var result = dialog.ShowDialog(mainWindow);
                if (result != true) return;
                // Uses the normalized start and step of the drawn build, so the CSV rows match the
                // chart even if the settings changed since then.
                var startTimeUtc = _startTimeUtc;
                var selectedTimeIndex = _selectedTimeStep;
                VisitorsReportCsvExporter.Export(_result, selectedTimeIndex, startTimeUtc, dialog.FileName);
            }
            catch (Exception)
            {
                var warnMessage = Strings.GUI.Report.MessageNoSaveFileDialog;
                ShowInfo(_visitorReportPresentation.PresentationControl, warnMessage);
            }
        }

        private void Reinitialize()
        {
            // The database is read from the current settings before CreateSettingsReport replaces
            // them, so this order matters. The old event handlers are unhooked inside that call.
            _faceContext = FaceContext.Create(_visitorReportSettings.CurrentDatabase, _pluginClientToolSet);
            CreateSettingsReport();
            RaiseSettingsChanged();
        }
    }
}
