/*
 * Builds a PDF report that lists face groups with their face counts and a database total, after
 * asking the user where to save it. ExportReportAsync turns the group view models into a
 * name-to-count dictionary. GenerateReportAsync shows the save dialog, renders the document on a
 * long-running task, then offers to open the file. CreatePdfReport assembles the document: a
 * title, a timestamp subheader, and a three-column table whose group names are split into several
 * paragraphs when they are wider than their column, as measured with PdfSharp. The save dialog
 * stores the file path and report time in fields that the later rendering steps read, so it must
 * run first. Errors are logged and shown to the user in warning boxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using GUISDK.Controls;
using GUISDK.Helpers;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Strings = Localization.Strings;
using Border = MigraDocCore.DocumentObjectModel.Border;
using Cell = MigraDocCore.DocumentObjectModel.Tables.Cell;
using Document = MigraDocCore.DocumentObjectModel.Document;
using Paragraph = MigraDocCore.DocumentObjectModel.Paragraph;
using Table = MigraDocCore.DocumentObjectModel.Tables.Table;
using VerticalAlignment = MigraDocCore.DocumentObjectModel.Tables.VerticalAlignment;

namespace FaceRecognition.Client.FaceDatabase
{
    internal class FaceGroupsReportExporter
    {
        /// <summary>
        /// Name of the style registered in CreatePdfDocument. The report table uses it, and
        /// GetTextWidth reads its font name, so measured widths match the rendered font.
        /// </summary>
        private const string TableStyle = "Table";

        /// <summary>
        /// Point size set on the Normal style, which the table style inherits. The same size is
        /// passed to GetTextWidth when splitting group names.
        /// </summary>
        private const int FontSize = 10;

        /// <summary>
        /// Path chosen in the save dialog. GeneratePdfReport writes to it and GenerateReportAsync
        /// opens it afterwards.
        /// </summary>
        private string _fullPathFileName;
        /// <summary>
        /// Captured when the save dialog opens and used in both the proposed file name and the
        /// subheader, so both show the same moment in UTC.
        /// </summary>
        private DateTime _reportDateTimeUtc;

        /// <summary>
        /// Duplicate group names make Dictionary.Add throw while the map is built. That happens
        /// outside the try in GenerateReportAsync, so the exception reaches this method's caller.
        /// </summary>
        public async Task ExportReportAsync(IEnumerable<FaceDatabaseGroupVm> faceDatabaseGroupVms, int allRecordsCount)
        {
            var facesCountToGroupsMap = GetFacesCountToGroupsMap(faceDatabaseGroupVms);
            await GenerateReportAsync(facesCountToGroupsMap, allRecordsCount);
        }

        private static void ShowWarningMessage(string message)
        {
            McMessageBox.Show(AncestorHelper.FindActiveWindow(),
                message,
                Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.WarningMessageBoxCaption,
                McMessageBoxButton.OK,
                MessageBoxType.Warning);
        }

        /// <summary>
        /// Appends the last row: a bold label with a smaller italic clarification in a cell
        /// spanning the first two columns, and the passed-in total in the third column.
        /// </summary>
        private static void AddTableSummaryRow(Table table, int faceRecordsCount)
        {
            var summaryRow = AddPaddedRow(table);
            summaryRow.Format.Font.Bold = true;
            var paragraph = summaryRow.Cells[0].AddParagraph(Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.DatabaseTotalRecords);
            paragraph.AddLineBreak();
            paragraph.AddFormattedText(Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.ClarificationText, TextFormat.NotBold | TextFormat.Italic).Size = 8;
            // MergeRight = 1 makes cell 0 cover the order-number and group columns, so the row
            // lines up with the three-column header.
            summaryRow.Cells[0].MergeRight = 1;
            summaryRow.Cells[2].Format.Alignment = ParagraphAlignment.Center;
            summaryRow.Cells[2].AddParagraph(faceRecordsCount.ToString());
        }

        private static void AddTableHeaderRow(Table table)
        {
            var headerRow = AddPaddedRow(table);
            // HeadingFormat marks the row as a table heading, which MigraDoc repeats at the top of
            // each page the table continues onto.
            headerRow.HeadingFormat = true;
            headerRow.Format.Alignment = ParagraphAlignment.Center;
            headerRow.VerticalAlignment = VerticalAlignment.Center;
            headerRow.Format.Font.Bold = true;
            headerRow.Shading.Color = new Color(220, 220, 220);

            headerRow.Cells[0].AddParagraph(Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.OrderNumber);
            headerRow.Cells[1].AddParagraph(Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.Groups);
            headerRow.Cells[2].AddParagraph(Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.RecordsCount);
        }

        private static void AddTableColumns(Table table)
        {
            // Widths total 15.5 cm: order number, group name and count. FillReportTable reads the
            // group-name width back as the limit for wrapping names.
            table.AddColumn(Unit.FromCentimeter(1.5));
            table.AddColumn(Unit.FromCentimeter(8));
            table.AddColumn(Unit.FromCentimeter(6));
        }

        private static void AddReportHeader(Section section, string reportName)
        {
            var paragraph = section.AddParagraph(reportName);
            paragraph.Format.Font.Bold = true;
            paragraph.Format.Font.Size = 18;
            paragraph.Format.Alignment = ParagraphAlignment.Center;
            paragraph.Format.SpaceAfter = Unit.FromCentimeter(0.2);
        }

        /// <summary>
        /// Header, data and summary rows all come from here, each with 2 points of top and bottom
        /// padding.
        /// </summary>
        private static Row AddPaddedRow(Table table)
        {
            var row  = table.AddRow();
            row.TopPadding = 2;
            row.BottomPadding = 2;
            return row;
        }

        /// <summary>
        /// Failures are logged inside the task and then rethrown, so awaiting it surfaces them to
        /// the caller.
        /// </summary>
        private static Task RunLongRunningTaskAsync(Action workAction, string exceptionMessage = "Exception during task execution")
        {
            // The task is created unstarted and started explicitly so that LongRunning can be
            // passed. That option hints the scheduler to give the work its own thread instead of a
            // pool thread.
            var task = new Task(() =>
            {
                try
                {
                    workAction.Invoke();
                }
                catch (TaskCanceledException)
                {
                    // task is cancelled
                }
                catch (Exception ex)
                {
                    LogManager.LogMgr.LogException(ex, exceptionMessage);
                    throw;
                }
            }, TaskCreationOptions.LongRunning);
            task.Start();
            return task;
        }

        private void AddReportTable(Section section, Dictionary<string, int> facesCountToGroupsMap, int faceRecordsCount)
        {
            var table = section.AddTable();
            table.Style = TableStyle;
            AddTableColumns(table);
            AddTableHeaderRow(table);
            FillReportTable(table, facesCountToGroupsMap);
            AddTableSummaryRow(table, faceRecordsCount);

            // Borders are set after every row exists because SetEdge covers only the rows counted
            // at that moment: here the header, data and summary rows across all three columns.
            table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, MigraDocCore.DocumentObjectModel.Tables.Edge.Box | MigraDocCore.DocumentObjectModel.Tables.Edge.Interior, BorderStyle.Single, 0.75);
        }

        /// <summary>
        /// Writes one row per map entry in dictionary enumeration order, numbered from 1. The
        /// group-name column width is the limit handed to AddTextToCell.
        /// </summary>
        private void FillReportTable(Table table, Dictionary<string, int> facesCountToGroupsMap)
        {
            var document = table.Document;
            // Width.Point converts the 8 cm column to about 226.8 points.
            var groupNameMaxSpace = table.Columns[1].Width.Point;

            for (var i = 0; i < facesCountToGroupsMap.Count; i++)
            {
                var index = i + 1;
                var groupName = facesCountToGroupsMap.ElementAt(i).Key;
                var faceCount = facesCountToGroupsMap.ElementAt(i).Value;

                var row = AddPaddedRow(table);
                var orderNumberCell = row.Cells[0];
                var groupNameCell = row.Cells[1];
                var faceCountCell = row.Cells[2];

                orderNumberCell.Format.Alignment = ParagraphAlignment.Center;
                faceCountCell.Format.Alignment = ParagraphAlignment.Center;
                orderNumberCell.AddParagraph($"{index}");
                AddTextToCell(groupNameCell, groupName, document, groupNameMaxSpace, FontSize);
                faceCountCell.AddParagraph(faceCount.ToString());
            }
        }

        /// <summary>
        /// A name narrower than the limit goes into a single paragraph; a wider one is split by
        /// AddTextToCellInParts. Example: with the 226.8-point column the limit is 222.8 points, so
        /// a name measuring 150 points stays whole.
        /// </summary>
        private void AddTextToCell(Cell cell, string text, Document document, Unit cellMaxWidth, Unit fontsize)
        {
            var textWidth = GetTextWidth(text, document, fontsize);
            // substracts padding
            var maxCellWidth = cellMaxWidth.Value - 4;

            if (textWidth < maxCellWidth)
            {
                cell.AddParagraph(text);
                return;
            }
            AddTextToCellInParts(cell, text, document, maxCellWidth, fontsize);
        }

        /// <summary>
        /// Grows a line one character at a time, measuring the line plus the next character. A line
        /// ends when that width would exceed the limit, or when the next character is whitespace
        /// and the width is past half the limit, so long names break at the first space after the
        /// midpoint. Example: with a limit of 222.8 the half is 111.4. If adding a space gives 120
        /// points, the buffered text becomes a paragraph and the space is dropped. A non-space
        /// character that pushes past 222.8 starts the next line instead.
        /// </summary>
        private void AddTextToCellInParts(Cell cell, string text, Document document, double cellWidthLimit, Unit fontsize)
        {
            var stringBuilder = new StringBuilder();
            foreach (var symbol in text)
            {
                var tempText = $"{stringBuilder}{symbol}";
                var tempTextWidth = GetTextWidth(tempText, document, fontsize);
                var isWidthReachingLimit = tempTextWidth > cellWidthLimit;
                var allowedWidthToBreakAtSpace = cellWidthLimit / 2;
                var isWidthReachingHalfLimit = tempTextWidth > (allowedWidthToBreakAtSpace) && char.IsWhiteSpace(symbol);

                var shouldBreakString = isWidthReachingLimit || isWidthReachingHalfLimit;
                if (shouldBreakString)
                {
                    // Trim removes spaces left at either end of the finished line.
                    var buildedString = stringBuilder.ToString().Trim();
                    cell.AddParagraph(buildedString);
                    stringBuilder.Clear();
                }

                // The character that caused the break is carried into the next line unless it is
                // whitespace, which would only become leading space.
                if (!shouldBreakString || !char.IsWhiteSpace(symbol))
                {
                    stringBuilder.Append(symbol);
                }
            }

            // Text after the last break becomes the final paragraph. If only spaces remain,
            // nothing is added.
            var remainingString = stringBuilder.ToString().Trim();
            if (string.IsNullOrEmpty(remainingString))
            {
                return;
            }
            cell.AddParagraph(remainingString);
        }

        /// <summary>
        /// Measures text in points on a throwaway one-page PdfSharp document, using the table
        /// style's font family and the given size. It is called once per character while splitting,
        /// each time with a new document.
        /// </summary>
        private double GetTextWidth(string text, Document document, Unit fontsize)
        {
            double width;
            using(var pdfDocument = new PdfDocument())
            {
                var graphics = XGraphics.FromPdfPage(pdfDocument.AddPage());
                var xFont = new XFont(document.Styles[TableStyle].Font.Name, fontsize);
                width = graphics.MeasureString(text, xFont).Width;
            }
            return width;
        }

        private void AddReportSubHeader(Section section)
        {
            // The timestamp is the UTC time captured by ShowReportSaveDialog, so that method must
            // run before the document is built. The date is written day first, followed by the
            // time with seconds.
            var subHeaderText = $"{Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.SubHeaderText} {_reportDateTimeUtc:dd-MM-yyyy, HH:mm:ss}";
            var paragraph = section.AddParagraph(subHeaderText);
            paragraph.Format.Alignment = ParagraphAlignment.Center;
            paragraph.Format.SpaceAfter = Unit.FromCentimeter(0.8);
        }

        private Dictionary<string, int> GetFacesCountToGroupsMap(IEnumerable<FaceDatabaseGroupVm> faceDatabaseGroupVms)
        {
            var groupNameToFaceCountMap = new Dictionary<string, int>();
            foreach (var faceDatabaseGroupVm in faceDatabaseGroupVms)
            {
                groupNameToFaceCountMap.Add(faceDatabaseGroupVm.Name, faceDatabaseGroupVm.FaceCount);
            }
            return groupNameToFaceCountMap;
        }

        /// <summary>
        /// Cancelling the dialog or getting an empty file name ends quietly. Rendering runs off the
        /// UI thread, and the open prompt appears only after the file is saved. Process.Start with
        /// the file path lets the shell open it in the associated program.
        /// </summary>
        private async Task GenerateReportAsync(Dictionary<string, int> facesCountToGroupsMap, int recordsCount)
        {
            try
            {
                var dialogResult = ShowReportSaveDialog();
                if (dialogResult != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                if (string.IsNullOrEmpty(_fullPathFileName))
                {
                    return;
                }
                await RunLongRunningTaskAsync(() =>
                {
                    GeneratePdfReport(facesCountToGroupsMap, recordsCount);
                }, "Error while generating pdf report ");
                if (ShowReportOpenMessage() == MessageBoxResult.Yes)
                {
                    Process.Start($"{_fullPathFileName}");
                }
            }
            catch (Win32Exception e)
            {
                ShowWarningMessage(Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.OpeningReportError);
                LogManager.LogException(e, "Error while opening db status report ");
            }
            catch (Exception e)
            {
                ShowWarningMessage(Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.CreatingReportError);
                LogManager.LogException(e, "Error while creating db status report ");
            }
        }

        private MessageBoxResult ShowReportOpenMessage()
        {
            return McMessageBox.Show(AncestorHelper.FindActiveWindow(),
                Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.ReportOpenMessageBoxText,
                Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.ReportOpenMessageBoxCaption,
                McMessageBoxButton.YesNo,
                MessageBoxType.Question);
        }

        private System.Windows.Forms.DialogResult ShowReportSaveDialog()
        {
            // The time is stored before the dialog opens. The proposed name formats it with dashes
            // and an underscore, so a 14:05:09 time ends the name with _14-05-09, because colons
            // are not allowed in Windows file names.
            _reportDateTimeUtc = DateTime.UtcNow;
            var proposedFileName = $"{Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.FileName} {_reportDateTimeUtc:yyyy-MM-dd_HH-mm-ss}";
            var dialog = new System.Windows.Forms.SaveFileDialog
            {
                CheckPathExists = true,
                OverwritePrompt = true,
                Title = Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.SaveDialogTitle,
                FileName = proposedFileName,
                Filter = Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.Filter
            };
            var dialogResult = dialog.ShowDialog();
            // FileName is read even when the dialog is cancelled; GenerateReportAsync checks the
            // result before using it.
            _fullPathFileName = dialog.FileName;
            return dialogResult;
        }

        private void GeneratePdfReport(Dictionary<string, int> facesCountToGroupsMap, int faceRecordsCount)
        {
            var document = CreatePdfReport(facesCountToGroupsMap, faceRecordsCount);
            // The true argument selects Unicode text encoding, so localized strings render.
            var renderer = new PdfDocumentRenderer(true)
            {
                Document = document
            };
            // RenderDocument lays out the MigraDoc document into a PdfSharp document. Save then
            // writes it to the chosen path, replacing a file the dialog's overwrite prompt
            // allowed.
            renderer.RenderDocument();
            renderer.PdfDocument.Save(_fullPathFileName);
        }

        /// <summary>
        /// Builds the document in this order: styles and page setup, a section with footers, the
        /// title, the timestamp line, then the table.
        /// </summary>
        private Document CreatePdfReport(Dictionary<string, int> facesCountToGroupsMap, int faceRecordsCount)
        {
            var reportTitle = Strings.FaceRecognitionPlugin.Catalog.FaceGroupsReport.ReportTitle;
            var document = CreatePdfDocument(reportTitle);
            var section = CreateDocumentSection(document);
            AddReportHeader(section, reportTitle);
            AddReportSubHeader(section);
            AddReportTable(section, facesCountToGroupsMap, faceRecordsCount);
            return document;
        }

        private Section CreateDocumentSection(Document document)
        {
            var section = document.AddSection();
            var primaryPageNumberStyled = new Paragraph();
            primaryPageNumberStyled.Format.Alignment = ParagraphAlignment.Center;
            // The tab before the page field, together with centered alignment, produces a centered
            // page number in the footer.
            primaryPageNumberStyled.AddTab();
            primaryPageNumberStyled.AddPageField();
            section.Footers.Primary.Add(primaryPageNumberStyled);
            // Clone gives the even-page footer its own copy instead of sharing the same paragraph
            // object.
            var evenPageNumberStyled = primaryPageNumberStyled.Clone();
            section.Footers.EvenPage.Add(evenPageNumberStyled);
            return section;
        }

        private Document CreatePdfDocument(string reportTitle)
        {
            var document = new Document
            {
                Info =
                {
                    Title = reportTitle
                },
                DefaultPageSetup =
                {
                    Orientation = Orientation.Portrait,
                    LeftMargin = Unit.FromCentimeter(2.5),
                    RightMargin = Unit.FromCentimeter(2.5),
                }
            };
            // The table style is based on Normal, so it inherits this 10-point size. GetTextWidth
            // looks the style up by name, so it must exist before the table is filled.
            document.Styles["Normal"].Font.Size = FontSize;
            document.Styles.AddStyle(TableStyle, "Normal");
            return document;
        }
    }
}
