/*
 * Builds a parking counting report. Initialize checks its inputs, creates a car context and calls
 * CreateSettingsReport, which loads the plugin's parking zones and connects the settings view
 * model, presentation, exporter and data generator. When a report is requested, the settings view
 * model validates the input and yields filter params, and BuildReportInBackgroundThread runs
 * ApplyFilter on a long-running task. ApplyFilter gathers the selected zones' channels, reloads
 * car records, reads zone status events for the UTC period and converts them to chart data for the
 * presentation; that result is also kept for export. A ReportChanging event from the settings
 * rebuilds everything against the chosen database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.GUI;
using Gardalor.GUI.Reports;
using Gardalor.Utility;
using GUISDK.Controls;
using GUISDK.Helpers;
using GUISDK.Reports;
using Localization;
using Microsoft.Win32;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;
using PlateRecognition.Events;
using PlateRecognition.Export;
using PlateRecognition.Report.Parking.Common;
using PlateRecognition.Report.Parking.Counting;
using PlateRecognition.Settings;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    using Strings = Localization.Strings;

    internal abstract class BaseParkingCountingReport : BasePluginReport<ParkingCountingReportFilterParams>
    {
        /// <summary>
        /// Zone settings keyed by ZoneId and filled in CreateSettingsReport; the same instance is
        /// handed to the settings view model and to the data generator.
        /// </summary>
        private Dictionary<Guid, ParkingZoneSettings> _parkingZones;
        /// <summary>
        /// Car records keyed by license plate. ApplyFilter clears and refills this same instance,
        /// which is the one passed to the data generator, instead of replacing it.
        /// </summary>
        private Dictionary<string, CarRecord> _carRecords;
        private DateTime _dateTimeBeginUtc;
        private DateTime _dateTimeEndUtc;

        private Task _applyFilter;

        private ParkingCountingReportSettings _parkingCountingReportSettings;
        private ParkingCountingReportSettingsVm _reportSettingsVm;

        private ParkingCountingReportPresentation _presentation;
        private ParkingCountingReportPresentationVm _presentationVm;

        private ParkingCountingReportExporter _exporter;
        private ICarContext _carContext;
        private IPluginClientToolSet _pluginToolSet;

        private CountingReportDataGenerator _reportDataGenerator;

        public override string ButtonReportText => Strings.AutoVPRSPlugin.Reports.CarReportButton;
        public override bool IsAutoBuildReportAtStartup => false;
        public override bool IsReportContentScrollDisabled => true;
        /// <summary>
        /// Last generated report data; ApplyFilter sets it and ExportReportAsync reads it, so an
        /// export writes the most recently built report.
        /// </summary>
        private ParkingCountingReportData _parkingEntries;

        public override object GetSettingsControl()
        {
            return _parkingCountingReportSettings;
        }

        public override object GetPresentationControl()
        {
            return _presentation;
        }

        public override void Initialize(IPluginClientToolSet pluginToolSet, IPluginReportSettings pluginReportSettings,
            IFullScreenController reportFullScreenController)
        {
            if (pluginToolSet == null)
            {
                throw new CarException("pluginToolSet is null");
            }

            if (pluginReportSettings == null)
            {
                throw new CarException("pluginReportSettings is null");
            }

            _pluginToolSet = pluginToolSet;
            // Guid.Empty is used at startup; Reinitialize later replaces this context with one
            // built from the database chosen in the settings.
            _carContext = CarContext.Create(_pluginToolSet, Guid.Empty, PluginId);
            _carRecords = new Dictionary<string, CarRecord>();

            CreateSettingsReport();
        }

        protected override bool IsInvalidInputParams(out ReportBuildingException exception)
        {
            // The report is invalid exactly when IsSearchReady returns false, and the exception it
            // produces is passed out.
            return !_reportSettingsVm.IsSearchReady(out exception);
        }

        protected override ParkingCountingReportFilterParams CreateReportState()
        {
            return _reportSettingsVm.GetSearchOptions();
        }

        protected override void BuildReportInBackgroundThread(ParkingCountingReportFilterParams workTimeReportFilterParams,
            IReportBuildingContext reportBuildingContext)
        {
            // Reset before the build starts so the settings view knows no finished report is
            // available; ApplyFilter sets it back to true only after the presentation has been
            // filled.
            _reportSettingsVm.IsReportCreated = false;
            // Any exception from ApplyFilter, including the one raised when the building context
            // is cancelled, is caught and logged here rather than propagated.
            _applyFilter = new Task(async () =>
            {
                try
                {
                    await ApplyFilter(workTimeReportFilterParams, reportBuildingContext);
                }
                catch (Exception ex)
                {
                    PlateRecognitionCommon.Logger?.LogException(ex,
                        "732F085E-5B37-4273-9C01-CBA946AF9B06, An error occurred while generating ParkingCountingReport");
                }
            }, TaskCreationOptions.LongRunning);

            _applyFilter.Start();
        }

        private void CreateSettingsReport()
        {
            // A missing or differently typed general settings object yields an empty zone list, so
            // the report starts with no zones instead of failing.
            var parkingZones =
                (_pluginToolSet.ConfigReader.FindGeneralPluginSettings(PluginId) as AutoVPRSPlugin.GeneralSettings)
                ?.ParkingZones ?? new List<ParkingZoneSettings>();
            _parkingZones = new Dictionary<Guid, ParkingZoneSettings>();
            // Dictionary.Add throws ArgumentException if two zones share a ZoneId.
            foreach (var zone in parkingZones)
            {
                _parkingZones.Add(zone.ZoneId, zone);
            }

            // Detach from the previous view model before replacing it, so a later ReportChanging
            // from the old instance does not rebuild this report again.
            if (_reportSettingsVm != null)
            {
                _reportSettingsVm.ReportChanging -= Reinitialize;
            }

            _reportSettingsVm = new ParkingCountingReportSettingsVm(_carContext, _parkingZones, PluginId);
            _reportSettingsVm.ReportChanging += Reinitialize;
            _parkingCountingReportSettings = new ParkingCountingReportSettings() { DataContext = _reportSettingsVm };
            _reportSettingsVm.GetChannels();

            _presentationVm = new ParkingCountingReportPresentationVm();
            _presentation = new ParkingCountingReportPresentation() { DataContext = _presentationVm };

            if (_exporter != null)
            {
                _reportSettingsVm.ReportExporting -= ExportReportAsync;
            }

            _exporter = new ParkingCountingReportExporter();
            _reportSettingsVm.ReportExporting += ExportReportAsync;

            // Created after _parkingZones has been rebuilt, so the generator receives the current
            // zone map together with the car record dictionary.
            _reportDataGenerator = new CountingReportDataGenerator(_parkingZones, _carRecords);
        }

        private async void ExportReportAsync()
        {
            try
            {
                // The name ends with the local time down to the second, so repeated exports get
                // distinct default names unless they fall within the same second.
                var fileName =
                    $"{Strings.FaceRecognitionPlugin.Reports.SaveDialogFileName}_{Strings.AutoVPRSPlugin.Reports.CountingReportTitle}_{DateTime.Now:dd-MM-yy_HH-mm-ss}";
                var saveFileDialog = new SaveFileDialog
                {
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    Title = Strings.AutoVPRSPlugin.ExportControlMain.Header,
                    FileName = fileName,
                    Filter = "(*.csv)|*.csv|(*.xlsx)|*.xlsx",
                };

                // ShowDialog returns a nullable bool; cancelling or closing gives false or null,
                // and the export is abandoned without a message.
                if (saveFileDialog.ShowDialog() != true)
                    return;

                var path = saveFileDialog.FileName;
                // FilterIndex is 1-based, so the csv entry gives 1 and the xlsx entry gives 2;
                // these numbers are cast directly to ReportExportFormat.
                var exportFormat = (ReportExportFormat)saveFileDialog.FilterIndex;

                await _exporter.ExportReportAsync(_parkingEntries, exportFormat, path);

                McMessageBox.Show(AncestorHelper.FindActiveWindow(),
                    Strings.FaceRecognitionPlugin.Reports.ExportData,
                    Strings.GUI.Archive.Report.Export,
                    McMessageBoxButton.Ok,
                    MessageBoxType.Information);
            }
            catch (Exception exception)
            {
                // A failure in the dialog or the exporter is logged and shown to the user in an
                // error box; nothing is rethrown.
                var errorMessage = Strings.FaceRecognitionPlugin.Reports.SaveDialogErrorMsg;
                PlateRecognitionCommon.Logger?.LogException(exception, errorMessage);

                McMessageBox.Show(AncestorHelper.FindActiveWindow(),
                    Strings.FaceRecognitionPlugin.Reports.ExportDataError,
                    Strings.GUI.Archive.Report.Export,
                    McMessageBoxButton.Ok,
                    MessageBoxType.Error);
            }
        }

        private async Task ApplyFilter(ParkingCountingReportFilterParams reportFilterParams, IReportBuildingContext reportBuildingContext)
        {
            // Null params end the build without signalling completion.
            if (reportFilterParams == null)
            {
                return;
            }

            // ToUniversalTime treats Local and Unspecified values as local time, so the period
            // sent to the archive is in UTC.
            _dateTimeEndUtc = reportFilterParams.DateTimeEndLocal.ToUniversalTime();
            _dateTimeBeginUtc = reportFilterParams.DateTimeBeginLocal.ToUniversalTime();
            var zoneIds = reportFilterParams.ZoneIds;
            var cameras = new List<Guid>();

            // Collects the channels of each selected zone and skips a channel already added from
            // an earlier zone; for example, zone A with c1, c2 and zone B with c2, c3 give c1, c2,
            // c3.
            foreach (var zonesSettingse in _parkingZones.Values.Where(z => zoneIds.Contains(z.ZoneId)).ToList())
            {
                var ownZonesCameras = zonesSettingse.AllChannels.Where(zonesCamera => !cameras.Contains(zonesCamera));
                cameras.AddRange(ownZonesCameras);
            }

            // Cancellation checkpoints sit between the slow steps, so a cancelled build stops
            // before reading records or events.
            reportBuildingContext.ThrowIfCancellationRequested();

            // Waits until the cache returns all records. A plate that appears twice makes Add
            // throw, which ends the build; the task wrapper logs it.
            var carRecords = _carContext.ClientCache.GetRecordsAsync().Result.ToList();

            _carRecords.Clear();
            foreach (var carRecord in carRecords)
            {
                _carRecords.Add(carRecord.LicensePlateNumber, carRecord);
            }

            reportBuildingContext.ThrowIfCancellationRequested();

            // The collected channels become the channel filter for the archive query.
            var channelsFilter = SelectedItemsStrict<Guid>.CreateStrictSelective(cameras);
            var queryOptions = await _reportSettingsVm.GetQueryOptions();

            // Reads only ParkingZoneStatusUpdatedEvent records, identified by the type's GUID, for
            // those channels within the UTC period.
            var allEvents = DbEventFinder.GetAllEventsInTimePeriod(
                _carContext.PluginToolSet.ArchiveEventsReader,
                channelsFilter,
                typeof(ParkingZoneStatusUpdatedEvent).GUID,
                queryOptions,
                _dateTimeBeginUtc,
                _dateTimeEndUtc);

            var chartStep = reportFilterParams.SelectedChartStep;
            // The same chart step drives both the conversion and the presentation, so the data and
            // the chart agree on the step.
            _parkingEntries = _reportDataGenerator.ConvertRawEventsToParkingData(allEvents, chartStep);
            _presentationVm.FillReportResult(_parkingEntries, chartStep, _dateTimeBeginUtc, _dateTimeEndUtc);
            _reportSettingsVm.IsReportCreated = true;

            // Completion is signalled only after the view models hold the new data.
            RaiseSuccesCompletedSync();
        }

        private void Reinitialize()
        {
            // Builds a new context for the database now chosen in the settings.
            // CreateSettingsReport then recreates each view model and helper, and only after that
            // is the host told the settings changed.
            _carContext =
                CarContext.Create(_reportSettingsVm.CurrentDatabase, _pluginToolSet);
            CreateSettingsReport();

            RaiseSettingsChanged();
        }
    }
}
