/*
 * Exports the car report's recognition events to a CSV or XLS file that the user picks.
 * ShowFileSaveDialogSynchronously must run first; it stores the path and the format, and
 * ExportAsync returns without work while no path is stored. ExportAsync clears the shared result
 * list and runs AutoVPRSExportHelper, passing it two callbacks. OnNewResultItem collects each
 * result into the list, and OnExportFinished writes the collected list to the file in one step, in
 * the order chosen by the search.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AutoVPRSPlugin;
using Strings = Localization.Strings;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;
using PlateRecognition.Export;
using Microsoft.Win32;
using Gardalor.Archiving;
using System.Collections.Generic;

namespace PlateRecognition.Client.Report.Export
{
    class ReportExport
    {
        private readonly ICarContext _carContext;
        private readonly IArchiveEventsReader _archiveEventsReader;
        /// <summary>
        /// Filled only through OnNewResultItem and cleared at the start of each export, so a reused
        /// instance never writes results from an earlier run.
        /// </summary>
        private readonly List<AutoVPRSExportResult> _resultsList = new List<AutoVPRSExportResult>();

        private string _fullPathFileName;
        private bool _exportToCsv;
        /// <summary>
        /// True when the search does not start from the beginning; passed to the converter when the
        /// file is written.
        /// </summary>
        private bool _exportInBackwardOrder;

        public ReportExport(ICarContext carContext, IArchiveEventsReader archiveEventsReader)
        {
            _carContext = carContext;
            _archiveEventsReader = archiveEventsReader;
            _fullPathFileName = string.Empty;
            _exportToCsv = false;
        }

        public bool ShowFileSaveDialogSynchronously()
        {
            try
            {
                string fileDefaultName =
                    $"{Strings.AutoVPRSPlugin.ExportControlMain.Sheet}_{DateTime.UtcNow:dd-MM-yy_HH-mm-ss}";
                SaveFileDialog sfg = new SaveFileDialog
                {
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    Title = Strings.AutoVPRSPlugin.ExportControlMain.BStartExport,
                    FileName = fileDefaultName,
                    Filter = Strings.AutoVPRSPlugin.ExportControlMain.ExportType
                };

                bool? result = sfg.ShowDialog();
                if (!result.HasValue || !(bool) result)
                {
                    return false;
                }

                _fullPathFileName = sfg.FileName;
                // FilterIndex is one-based, so the first entry in the localized filter string
                // selects CSV and any other entry selects XLS; the order of the entries in that
                // string decides the format.
                _exportToCsv = sfg.FilterIndex == 1;
                return true;
            }
            catch (Exception e)
            {
                string errorMsg = Strings.AutoVPRSPlugin.ExportControlMain.ErrorMsg;
                PlateRecognitionCommon.Logger.LogException(e, errorMsg);
                return false;
            }
        }

        public async Task ExportAsync(CarReportSearchOptions carReportSearchOptions, CancellationToken cancellationToken = default)
        {
            try
            {
                if (string.IsNullOrEmpty(_fullPathFileName))
                {
                    return;
                }

                // The full car list is handed to the helper together with the channels, the time
                // range and the query options from the search.
                var carList = await _carContext.ClientCache.GetRecordsAsync();
                _resultsList.Clear();
                var unifiedLogEventsSearchParams = carReportSearchOptions.UnifiedLogEventsSearchParams;
                _exportInBackwardOrder = !unifiedLogEventsSearchParams.IsSearchFromBegin;
                await new AutoVPRSExportHelper(
                    _carContext.PluginToolSet,
                    _archiveEventsReader,
                    carList,
                    unifiedLogEventsSearchParams.SelectedChannels,
                    unifiedLogEventsSearchParams.StartTime,
                    unifiedLogEventsSearchParams.FinishTime,
                    carReportSearchOptions.RawQueryOptions,
                    OnNewResultItem,
                    OnExportFinished,
                    cancellationToken).ExportAsync();
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, so the caller cannot tell a failed export from
                // a finished one.
                PlateRecognitionCommon.Logger.LogException(exception, "Car->ExportAsync");
            }
        }

        private void OnNewResultItem(AutoVPRSExportResult autoVprsExportResult)
        { 
            _resultsList.Add(autoVprsExportResult);
        }

        private void OnExportFinished()
        {
            // Writes everything collected by OnNewResultItem, using the path and format stored by
            // the dialog.
            var reportConverter = new AutoVPRSExportCsvAndXls<AutoVPRSExportResult>(_resultsList, false, _exportInBackwardOrder);
            if (_exportToCsv)
            {
                reportConverter.ExportCsvToFile(_fullPathFileName);
            }
            else
            {
                reportConverter.ExportXlsToFile(_fullPathFileName);
            }
        }
    }
}
