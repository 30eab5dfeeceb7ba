/*
 * Exports the work-time tracking table from the presentation view model to an .xls workbook
 * through NPOI. ExportReport asks for a path on the calling thread, then builds and writes the
 * workbook on a pool thread and reports the outcome in a message box. The sheet layout is fixed:
 * row 0 holds the settings headers, row 1 their values and row 2 the table headers. From row 3,
 * each distinct date gets a gray banner followed by its items, and a hint row comes last. Column
 * positions follow the ordered lists in WorkTimeTrackingReportExportersConstants, and the
 * total-time column spans two cells.
 */
using GUISDK.Controls;
using GUISDK.Helpers;
using Localization.Strings;
using Reports = Localization.Strings.FaceRecognitionPlugin.Reports;
using Strings = Localization.Strings.Plugins.WorkTimeTracking;
using Microsoft.Win32;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    using FaceRecognitionPlugin = Localization.Strings.FaceRecognitionPlugin;

    internal class WorkTimeTrackingReportExporter
    {
        /// <summary>
        /// These two fields are static, so every exporter shares them. AddTablesHeaders sets them
        /// and CreateWorkBook reads them for the hint row, so the headers must be written first.
        /// </summary>
        private static int _firstEntranceColumnIndex;

        private static int _totalTimeInZoneIndex;
        private readonly WorkTimeTrackingPresentationVm _presentationVm;
        private readonly WorkTimeTrackingReportSettingsVm _settingsVm;

        /// <summary>
        /// CreateStyles makes these styles for each workbook, and it must run before AddDateRow and
        /// AddItem use them.
        /// </summary>
        private ICellStyle _grayCellStyle;
        private ICellStyle _orangeFontCellStyle;
        /// <summary>
        /// This is set only when the save dialog is confirmed, and ExportXlsToFile reads it.
        /// </summary>
        private string _fullPathFileName;

        public WorkTimeTrackingReportExporter(WorkTimeTrackingPresentationVm presentationVm,
            WorkTimeTrackingReportSettingsVm settingsVm)
        {
            _presentationVm = presentationVm;
            _settingsVm = settingsVm;
        }

        /// <summary>
        /// The dialog runs synchronously before any background work starts. Cancelling it ends the
        /// export with no message.
        /// </summary>
        public async void ExportReport()
        {
            if (!ShowFileSaveDialogSynchronously())
            {
                return;
            }

            try
            {
                // Any exception thrown while building or writing the file surfaces at this await,
                // and the catch below then shows the error box instead of the success box.
                await Task.Run(() => ExportXlsToFile());

                McMessageBox.Show(AncestorHelper.FindActiveWindow(), Reports.ExportData,
                    GUI.Archive.Report.Export, McMessageBoxButton.OK, MessageBoxType.Information);
            }
            catch
            {
                McMessageBox.Show(AncestorHelper.FindActiveWindow(), Reports.ExportDataError,
                    GUI.Archive.Report.Export, McMessageBoxButton.OK, MessageBoxType.Error);
            }
        }

        /// <summary>
        /// Looks up the bool flag that AlarmProperties pairs with this column and reads it from the
        /// item. A column with no pair, or a null flag, counts as no alarm. For example,
        /// DateTimeLastExit reads IsViolationTimeTo.
        /// </summary>
        private static bool IsCellAlarm(string currentPropertyName, List<PropertyInfo> propertyInfos,
            WorkTimeTrackingReportItemVm item)
        {
            if (!WorkTimeTrackingReportExportersConstants.AlarmProperties.ContainsKey(currentPropertyName))
            {
                return false;
            }

            var alarmPropertyName = WorkTimeTrackingReportExportersConstants.AlarmProperties[currentPropertyName];
            var alarmProperty = propertyInfos.Find(p => p.Name == alarmPropertyName);
            var result = alarmProperty.GetValue(item) as bool?;

            return result != null && (bool)result;
        }

        /// <summary>
        /// Turns one property value into cell text and an optional type. A DateTime becomes a short
        /// time in the current culture and a TimeSpan becomes hours and minutes. Doubles, floats
        /// and ints become invariant-culture numeric text, and anything else uses ToString with no
        /// type.
        /// </summary>
        private static CellInfo GetCellInfos(PropertyInfo propertyInfo, object item)
        {
            var value = propertyInfo.GetValue(item);

            if (value is DateTime)
            {
                var dateTime = (DateTime)value;
                return new CellInfo(null, dateTime.ToShortTimeString());
            }

            if (value is TimeSpan)
            {
                var timeSpan = (TimeSpan)value;
                // hh shows only the hours component (0–23), so a span of 25 hours 10 minutes
                // prints as 01:10.
                return new CellInfo(null, timeSpan.ToString("hh\\:mm"));
            }

            // A boxed float cannot be unboxed to double, so the value is converted instead.
            if (value is double || value is float)
            {
                // Invariant text matches the invariant parse in AddCell, so 7.5 round-trips
                // through "7.5" whatever the user's decimal separator is.
                return new CellInfo(CellType.Numeric, Convert.ToDouble(value).ToString(CultureInfo.InvariantCulture));
            }

            if (value is int)
            {
                return new CellInfo(CellType.Numeric, ((int)value).ToString(CultureInfo.InvariantCulture));
            }

            return new CellInfo(null, value == null ? null : value.ToString());
        }

        /// <summary>
        /// Numeric content that parses as an invariant double is stored as a number. Everything
        /// else, including numeric-typed text that fails to parse, is stored as a string.
        /// </summary>
        private static void AddCell(CellInfo cellInfo, ICell cell)
        {
            if (cellInfo.CellType != null)
            {
                // The type is set before the value; numeric cells get a number value.
                cell.SetCellType((CellType)cellInfo.CellType);
            }

            double number;
            if (cellInfo.CellType == CellType.Numeric &&
                double.TryParse(cellInfo.CellContent, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                cell.SetCellValue(number);
                return;
            }

            cell.SetCellValue(cellInfo.CellContent);
        }

        /// <summary>
        /// Writes the table header row and returns its width in columns. The total-time header is
        /// merged over two cells and moves the column on by two, so the eight headers give a width
        /// of 9: first entrance at column 3, total time at columns 5–6 and groups at column 8.
        /// </summary>
        private static int AddTablesHeaders(ISheet sheet, int startColumn, int headersRowIndex)
        {
            var headerRow = sheet.CreateRow(headersRowIndex);
            var columnIterator = startColumn;

            foreach (var header in WorkTimeTrackingReportExportersConstants.Headers)
            {
                headerRow.CreateCell(columnIterator + startColumn).SetCellValue(header);

                if (header == Strings.FirstEntrance)
                {
                    _firstEntranceColumnIndex = columnIterator;
                }

                if (header == Strings.AllTimeSpentInZone)
                {
                    _totalTimeInZoneIndex = columnIterator;
                }

                if (header == Strings.AllTimeSpentInZone)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(headersRowIndex, headersRowIndex, columnIterator,
                        columnIterator + 1));
                    columnIterator++;
                }

                columnIterator++;
            }

            return columnIterator - startColumn;
        }

        /// <summary>
        /// Writes the settings header row. The regulations caption is merged across columns 0–2,
        /// and the other four captions land in columns 3 to 6, above the values from
        /// AddSettingsValues.
        /// </summary>
        private static void AddSettingsHeaders(ISheet sheet, int startColumn, int settingsHeadersRowIndex)
        {
            var settingsColumnIterator = startColumn;
            var headerRow = sheet.CreateRow(settingsHeadersRowIndex);

            foreach (var header in WorkTimeTrackingReportExportersConstants.SettingsHeaders)
            {
                headerRow.CreateCell(settingsColumnIterator).SetCellValue(header);

                if (header == Strings.Regulations)
                {
                    sheet.AddMergedRegion(new CellRangeAddress(settingsHeadersRowIndex, settingsHeadersRowIndex,
                        settingsColumnIterator, settingsColumnIterator + 2));
                    settingsColumnIterator += 2;
                }

                settingsColumnIterator++;
            }
        }

        /// <summary>
        /// Leaves columns 0–2 merged and empty under the regulations caption. It then reads each
        /// SettingsProperties name from the settings view model by reflection into columns 3 to 6,
        /// formatted by GetCellInfos.
        /// </summary>
        private void AddSettingsValues(ISheet sheet, int startColumn, int settingsIndex)
        {
            var row = sheet.CreateRow(settingsIndex);
            sheet.AddMergedRegion(new CellRangeAddress(settingsIndex, settingsIndex, startColumn, startColumn + 2));
            var column = startColumn + 3;

            var propertyInfos = typeof(WorkTimeTrackingReportSettingsVm).GetProperties().ToList();

            foreach (var propertyName in WorkTimeTrackingReportExportersConstants.SettingsProperties)
            {
                var propertyInfo = propertyInfos.Find(p => p.Name == propertyName);
                var cell = row.CreateCell(column);
                AddCell(GetCellInfos(propertyInfo, _settingsVm), cell);
                column++;
            }
        }

        /// <summary>
        /// Uses rows 0, 1 and 2. CreateWorkBook starts its data at row 3, and the returned table
        /// width sizes the date banners.
        /// </summary>
        private int AddHeadersAndSettingsFilters(ISheet sheet)
        {
            AddSettingsHeaders(sheet, 0, 0);
            AddSettingsValues(sheet, 0, 1);
            var headerSize = AddTablesHeaders(sheet, 0, 2);
            return headerSize;
        }

        /// <summary>
        /// The default file name joins a localized prefix with the current UTC time in
        /// dd-MM-yy_HH-mm-ss form. The method returns true and stores the path only on
        /// confirmation. A cancel, a null dialog result or a logged exception returns false.
        /// </summary>
        private bool ShowFileSaveDialogSynchronously()
        {
            try
            {
                var fileName = $"{Reports.SaveDialogFileName}_{DateTime.UtcNow:dd-MM-yy_HH-mm-ss}";
                var saveFileDialog = new SaveFileDialog
                {
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    Title = Reports.SaveDialogTitle,
                    FileName = fileName,
                    Filter = @"(*.xls)|*.xls"
                };

                var result = saveFileDialog.ShowDialog();

                if (result != true)
                {
                    return false;
                }

                _fullPathFileName = saveFileDialog.FileName;
            }
            catch (Exception e)
            {
                var message = Reports.SaveDialogErrorMsg;
                LogManager.LogException(e, message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The single cell is merged over all columnsCount columns, which is 0–8 for the
        /// nine-column table, and shows the date in the current culture's short date format.
        /// </summary>
        private void AddDateRow(ISheet sheet, int columnsCount, int rowIndex, DateTime date)
        {
            var cell = sheet.CreateRow(rowIndex).CreateCell(0);
            cell.CellStyle = _grayCellStyle;
            sheet.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, 0, columnsCount - 1));
            cell.SetCellValue(date.Date.ToShortDateString());
        }

        private void CreateStyles(IWorkbook workbook)
        {
            _orangeFontCellStyle = workbook.CreateCellStyle();
            var orangeFont = workbook.CreateFont();
            orangeFont.Color = IndexedColors.Orange.Index;
            _orangeFontCellStyle.SetFont(orangeFont);

            _grayCellStyle = workbook.CreateCellStyle();
            _grayCellStyle.FillPattern = FillPattern.SolidForeground;
            _grayCellStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
        }

        /// <summary>
        /// Items are grouped by LocalDate in order of first appearance. For each date a banner row
        /// is written, then each item with that date in list order. With three items on one date
        /// and two on the next, rows 3 and 7 are banners, rows 4–6 and 8–9 hold items, and the hint
        /// row is row 10.
        /// </summary>
        private HSSFWorkbook CreateWorkBook()
        {
            var data = _presentationVm.CollectionItems.Cast<WorkTimeTrackingReportItemVm>().ToList();
            var hssfworkbook = new HSSFWorkbook();
            var sheet = hssfworkbook.CreateSheet(FaceRecognitionPlugin.Export);
            CreateStyles(hssfworkbook);

            var propertyInfos = typeof(WorkTimeTrackingReportItemVm).GetProperties().ToList();
            var headerSize = AddHeadersAndSettingsFilters(sheet);
            var rowIndex = 3;

            foreach (var date in data.Select(w => w.LocalDate).Distinct())
            {
                AddDateRow(sheet, headerSize, rowIndex, date);
                rowIndex++;

                foreach (var item in data.Where(i => i.LocalDate == date))
                {
                    var headerRow = sheet.CreateRow(rowIndex);
                    AddItem(propertyInfos, headerRow, sheet, item, rowIndex);
                    rowIndex++;
                }
            }

            // The hint row reuses the column indexes recorded by AddTablesHeaders and mirrors the
            // two-cell merge of the total-time column.
            var hintRow = sheet.CreateRow(rowIndex);
            var cell = hintRow.CreateCell(_firstEntranceColumnIndex);
            var firstEntranceHint = $"* — {Strings.FirstEntranceHint} {Strings.HintAddition}";
            cell.SetCellValue(firstEntranceHint);

            var cellTotalTime = hintRow.CreateCell(_totalTimeInZoneIndex);
            sheet.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, _totalTimeInZoneIndex,
                _totalTimeInZoneIndex + 1));
            var allTimeSpentInZoneHint = $"* — {Strings.AllTimeSpentInZoneHint} {Strings.HintAddition}";
            cellTotalTime.SetCellValue(allTimeSpentInZoneHint);

            return hssfworkbook;
        }

        /// <summary>
        /// Writes the values in AdditionalProperties order, so each column lines up with its
        /// caption in Headers.
        /// </summary>
        private void AddItem(List<PropertyInfo> propertyInfos, IRow row, ISheet sheet, WorkTimeTrackingReportItemVm item, int rowIndex)
        {
            var columnIterator = 0;

            foreach (var propertyName in WorkTimeTrackingReportExportersConstants.AdditionalProperties)
            {
                var propertyInfo = propertyInfos.Find(p => p.Name == propertyName);
                var cell = row.CreateCell(columnIterator);
                var cellInfo = GetCellInfos(propertyInfo, item);

                // The asterisk marks items that have an interval with only an end, and points to
                // the hint row written after the table.
                if (item.HasAnyOnlyEndInterval &&
                    (propertyName == "TotalTimeInZone" || propertyName == "DateTimeFirstEntrance"))
                {
                    cellInfo = new CellInfo(cellInfo.CellType, $"{cellInfo.CellContent} *");
                }

                AddCell(cellInfo, cell);

                // A set violation flag turns the cell's font orange.
                if (IsCellAlarm(propertyName, propertyInfos, item))
                {
                    cell.CellStyle = _orangeFontCellStyle;
                }

                // The total-time cell is merged with its neighbour, so the next value lands two
                // columns on.
                if (propertyName == "TotalTimeInZone")
                {
                    sheet.AddMergedRegion(new CellRangeAddress(rowIndex, rowIndex, columnIterator, columnIterator + 1));
                    columnIterator++;
                }

                columnIterator++;
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, which the dialog's overwrite prompt has
        /// already confirmed. The stream is disposed even if Write throws, and the exception then
        /// reaches ExportReport's catch.
        /// </summary>
        private void ExportXlsToFile()
        {
            var workBook = CreateWorkBook();
            using (var fileStream = new FileStream(_fullPathFileName, FileMode.Create))
            {
                workBook.Write(fileStream);
            }
        }
    }
}
