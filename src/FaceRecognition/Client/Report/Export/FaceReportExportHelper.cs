/*
 * Runs a face report export to a file the user picks. ShowFileSaveDialogSynchronously has to
 * succeed first: it asks for the path and format and stamps the report time. ExportAsync then
 * snapshots the face database records, runs FaceExportHelper with the report search options and
 * collects its rows in a list. When the helper finishes, OnExportFinished writes the collected
 * rows as PDF, CSV or XLS. If no path was chosen, ExportAsync does nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FaceRecognition.Client.Common;
using GUISDK.Controls.ReportExport;
using GUISDK.Helpers;
using GUISDK.Resources;
using Localization.Strings;
using Microsoft.Win32;
using GUISDK.Controls.DocumentView;

namespace FaceRecognition.Client.Report.Export
{
    // The strings' class, not 031's plug-in class of the same name in the global namespace.
    using FaceRecognitionPlugin = Localization.Strings.FaceRecognitionPlugin;

    internal class FaceReportExportHelper
    {
        /// <summary>
        /// Rows of the current export; cleared at the start of each ExportAsync and read when the
        /// file is written.
        /// </summary>
        private readonly List<FaceExportResult> _resultsList = new List<FaceExportResult>();
        private readonly IFaceContext _faceContext;
        private readonly Gardalor.Archiving.IArchiveEventsReader _archiveEventsReader;
        private string _fullPathFileName;
        private FaceReportExportFormat _exportFormat;
        /// <summary>
        /// True when the search runs from the end; it is handed to the file writers.
        /// </summary>
        private bool _exportInBackwardOrder;
        private DateTime _reportDateTimeUtc;

        internal FaceReportExportHelper(IFaceContext faceContext, Gardalor.Archiving.IArchiveEventsReader archiveEventsReader)
        {
            _faceContext = faceContext;
            _archiveEventsReader = archiveEventsReader;
            _fullPathFileName = string.Empty;
            _exportFormat = FaceReportExportFormat.Pdf;
        }

        /// <summary>
        /// Returns true only when the user confirmed a file. A failure in the dialog is logged and
        /// reported as false. The report time stamped here is used both in the default file name
        /// and in the PDF.
        /// </summary>
        internal bool ShowFileSaveDialogSynchronously()
        {
            try
            {
                _reportDateTimeUtc = DateTime.UtcNow;
                string initialFile = string.Format("{0} {1:yyyy-MM-dd_HH-mm-ss}", FaceRecognitionPlugin.Reports.SaveDialogFileName, _reportDateTimeUtc);
                var saveFileDialog = new SaveFileDialog
                {
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    Title = FaceRecognitionPlugin.Reports.SaveDialogTitle,
                    FileName = initialFile,
                    Filter = FaceRecognitionPlugin.Reports.SaveDialogFilter
                };
                if (saveFileDialog.ShowDialog() != true)
                    return false;
                _fullPathFileName = saveFileDialog.FileName;
                // FilterIndex is the 1-based position of the chosen filter entry, cast straight to
                // the enum, so the entries of SaveDialogFilter and the enum values must be in the
                // same order.
                _exportFormat = (FaceReportExportFormat)saveFileDialog.FilterIndex;

                return true;
            }
            catch (Exception ex)
            {
                string msg = FaceRecognitionPlugin.Reports.SaveDialogErrorMsg;
                LogManager.LogException(ex, msg);
                return false;
            }
        }

        internal async Task ExportAsync(FaceReportSearchOptions faceReportSearchOptions, CancellationToken cancellationToken)
        {
            try
            {
                if (string.IsNullOrEmpty(_fullPathFileName))
                    return;

                // The records are read once, so every row of this export is joined against the
                // same snapshot.
                var recordsSnapshot = await _faceContext.DatabaseCache.GetRecordsAsync();
                _resultsList.Clear();
                var unifiedLogEventsSearchParams = faceReportSearchOptions.UnifiedLogEventsSearchParams;
                _exportInBackwardOrder = !unifiedLogEventsSearchParams.IsSearchFromBegin;
                var exportto = new FaceExportHelper(_archiveEventsReader, recordsSnapshot, unifiedLogEventsSearchParams.SelectedChannels,
                    unifiedLogEventsSearchParams.StartTime, unifiedLogEventsSearchParams.FinishTime, faceReportSearchOptions, OnNewResultItem, OnExportFinished, cancellationToken);

                // This completes only after the helper's finish callback, so the file has been
                // written when ExportAsync returns.
                await exportto.ExportAsync();
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "Face->ExportAsync");
            }
        }

        /// <summary>
        /// Called once per row by FaceExportHelper, in the order the rows are sent.
        /// </summary>
        private void OnNewResultItem(FaceExportResult autoVprsExportResult)
        {
            _resultsList.Add(autoVprsExportResult);
        }

        /// <summary>
        /// Writes PDF for the Pdf format, CSV for Csv, and XLS for any other value. It runs even
        /// when the export was cancelled, so a partial report is written. Write errors are logged
        /// only.
        /// </summary>
        private void OnExportFinished()
        {
            try
            {
                if (_exportFormat == FaceReportExportFormat.Pdf)
                {
                    var pdfExporter = new PdfFaceReportExporter(_resultsList, _reportDateTimeUtc, false, _exportInBackwardOrder, _faceContext.AnalystId);
                    pdfExporter.ExportPdfToFile(_fullPathFileName);
                }
                else
                {
                    var csvAndXlsx = new FaceExportCsvAndXls<FaceExportResult>(_resultsList, false, _exportInBackwardOrder, _faceContext.AnalystId);
                    if (_exportFormat == FaceReportExportFormat.Csv)
                        csvAndXlsx.ExportCsvToFile(_fullPathFileName);
                    else
                        csvAndXlsx.ExportXlsToFile(_fullPathFileName);
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "An error occurred while export report to file");
            }
        }
    }
}
