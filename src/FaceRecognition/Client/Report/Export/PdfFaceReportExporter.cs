/*
 * Builds a landscape PDF report of FaceExportResult records with MigraDocCore and renders it to a
 * file through PdfSharpCore. CreatePdfReport sets up the document and its Table style, then adds
 * one section with page-number footers, a title, a subheader carrying the report time, and a
 * bordered table. Column selection and header text follow the same rules as the CSV and XLS
 * exporter: TimeUtc always, and other columns only in long format and only for names the plugin
 * GUID allows. Cell text that does not fit its column is wrapped by measuring it with PdfSharpCore
 * fonts and adding one paragraph per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using FaceRecognition.Client.Common;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using Table = MigraDocCore.DocumentObjectModel.Tables.Table;

namespace FaceRecognition.Client.Report.Export
{
  internal class PdfFaceReportExporter
  {
    /// <summary>
    /// The style is created in CreatePdfDocument and read back in GetTextWidth to pick the
    /// measuring font, so it must exist before any cell is filled.
    /// </summary>
    private const string TableStyle = "Table";
    /// <summary>
    /// Used both as the document's base font size and as the size passed to text measurement, which
    /// keeps the measured widths in line with the rendered text.
    /// </summary>
    private const int FontSize = 8;
    private readonly bool _exportInBackwardOrder;
    private readonly List<FaceExportResult> _faceExportResults;
    private readonly bool _isShortFormat;
    private readonly Guid _pluginGuid;
    /// <summary>
    /// Printed in the subheader exactly as stored, with no time-zone conversion.
    /// </summary>
    private readonly DateTime _reportDateTimeUtc;

    public PdfFaceReportExporter(List<FaceExportResult> faceExportResults, DateTime reportDateTimeUtc, bool isShortFormat, bool exportInBackwardOrder, Guid pluginGuid)
    {
      _faceExportResults = faceExportResults;
      _isShortFormat = isShortFormat;
      _exportInBackwardOrder = exportInBackwardOrder;
      _pluginGuid = pluginGuid;
      _reportDateTimeUtc = reportDateTimeUtc;
    }

    /// <summary>
    /// The renderer is created with Unicode output enabled. The document is rendered first, and its
    /// PdfDocument is then saved to the path.
    /// </summary>
    public void ExportPdfToFile(string path)
    {
      var document = CreatePdfReport();
      var pdfRenderer = new PdfDocumentRenderer(true) {Document = document};
      pdfRenderer.RenderDocument();
      pdfRenderer.PdfDocument.Save(path);
    }

    /// <summary>
    /// Sets left and right margins of 1 cm on a landscape page. The Table style inherits from
    /// Normal, so it picks up the font size set here.
    /// </summary>
    private static Document CreatePdfDocument(int fontSize)
    {
      // Create the document...
      var marginSize = (double)Unit.FromCentimeter(1);

      var document = new Document
      {
        DefaultPageSetup =
        {
          Orientation = Orientation.Landscape,
          LeftMargin = marginSize,
          RightMargin = marginSize
        }
      };
      // Set default format options for the whole document...
      document.Styles["Normal"].Font.Size = fontSize;
      document.Styles.AddStyle(TableStyle, "Normal");
      return document;
    }

    private static Row AddPaddedRow(Table table)
    {
      var row = table.AddRow();
      // Int values convert to MigraDoc units in points, giving 2 points of vertical padding above
      // and below each row's content.
      row.TopPadding = 2;
      row.BottomPadding = 2;
      return row;
    }

    private static void AddReportHeader(Section section, string reportName)
    {
      // design header...
      var row1 = section.AddParagraph(reportName);
      // KeepWithNext keeps the title on the same page as the subheader that follows it.
      row1.Format.KeepWithNext = true;
      row1.Format.Font.Bold = true;
      row1.Format.Font.Size = 18;
      row1.Format.Alignment = ParagraphAlignment.Center;
      row1.Format.SpaceAfter = Unit.FromCentimeter(0.2);
    }

    private void AddReportSubHeader(Section section)
    {
      // Produces the subheader text followed by the time as day-month-year, a comma, then 24-hour
      // hours:minutes:seconds.
      var row2 = section.AddParagraph(string.Format("{0} {1:dd-MM-yyyy, HH:mm:ss}", Localization.Strings.FaceRecognitionPlugin.Reports.SubHeaderText, _reportDateTimeUtc));
      row2.Format.Alignment = ParagraphAlignment.Center;
      row2.Format.SpaceAfter = Unit.FromCentimeter(0.8);
    }

    /// <summary>
    /// The order matters: the document must exist so the Table style is available before the
    /// section, title, subheader and table are added beneath it.
    /// </summary>
    private Document CreatePdfReport()
    {
      var document = CreatePdfDocument(FontSize);
      var propertyInfos = typeof(FaceExportResult).GetProperties();
      var section = CreateDocumentSection(document);
      AddReportHeader(section, Localization.Strings.FaceRecognitionPlugin.Reports.ReportTitle);

      AddReportSubHeader(section);

      AddReportTable(section, propertyInfos, FontSize);
      return document;
    }

    private Section CreateDocumentSection(Document document)
    {
      var section = document.AddSection();
      var paragraph = new Paragraph();
      paragraph.Format.Alignment = ParagraphAlignment.Center;
      // A footer paragraph holding a tab and the current page number; a clone is added so the
      // primary and even-page footers each own a separate paragraph object.
      paragraph.AddTab();
      paragraph.AddPageField();
      section.Footers.Primary.Add(paragraph);
      var paragraphEvenPage = paragraph.Clone();
      section.Footers.EvenPage.Add(paragraphEvenPage);
      return section;
    }

    /// <summary>
    /// Columns are added first, because row cells are indexed by column. The width is set before
    /// filling, because AddTableReportEntry reads Columns.Width to decide wrapping.
    /// </summary>
    private void AddReportTable(Section section, IList<PropertyInfo> propertyInfos, int fontSize)
    {
      var table = section.AddTable();
      table.Style = TableStyle;
      AddTableColumns(table, propertyInfos);
      AddTableHeaderRow(table, propertyInfos);
      // Runs after AddTableColumns because it divides by Columns.Count.
      table.Columns.Width = GetTableColumnWidth(table);
      FillReportTable(table, propertyInfos, fontSize);
      // Draws a single 0.75-point box around every column and every row added so far, so it must
      // run after the table is filled.
      table.SetEdge(0, 0, table.Columns.Count, table.Rows.Count, MigraDocCore.DocumentObjectModel.Tables.Edge.Box, BorderStyle.Single, 0.75);
    }

    private void FillReportTable(Table table, IList<PropertyInfo> propertyInfos, int fontSize)
    {
      // LINQ's Reverse is applied to an enumerable view, so _faceExportResults keeps its order.
      var enumerable = !_exportInBackwardOrder ? _faceExportResults : _faceExportResults.AsEnumerable().Reverse();
      foreach (var faceExportResult in enumerable)
      {
        AddTableReportEntry(faceExportResult, table, propertyInfos, fontSize);
      }
    }

    /// <summary>
    /// Fills one padded row; cellIndex advances only for included properties, so it lines up with
    /// the columns created by AddTableColumns under the same filter.
    /// </summary>
    private void AddTableReportEntry(FaceExportResult faceExportResult, Table table, IEnumerable<PropertyInfo> propertyInfos, int fontSize)
    {
      var document = table.Document;
      var columnWidth = table.Columns.Width;
      var cellIndex = 0;
      var row = AddPaddedRow(table);
      foreach (var propertyInfo in propertyInfos)
      {
        if (IsIncludeProperty(propertyInfo.Name))
        {
          var value = propertyInfo.GetValue(faceExportResult, null);
          if (value is DateTime)
          {
            // Dates are shown in local time, and "{0}" formats values with the current culture's
            // default; a null value becomes an empty string.
            value = ((DateTime) value).ToLocalTime();
          }
          var cell = row.Cells[cellIndex];
          var cellText = string.Format("{0}", value);
          AddTextToCell(cell, cellText, document, columnWidth, fontSize);
          cellIndex++;
        }
      }
    }

    /// <summary>
    /// Needs no check on the type, unlike the generic exporter, because this class only handles
    /// FaceExportResult.
    /// </summary>
    private bool IsIncludeProperty(string propertyName)
    {
      var analystSpecificProperties = new List<string> {"TimeUtc"};
      var additionalProperties = GetAdditionalProperties(_pluginGuid);
      if (analystSpecificProperties.Contains(propertyName))
      {
        return true;
      }
      if (!_isShortFormat && additionalProperties.Contains(propertyName))
      {
        return true;
      }
      return false;
    }

    private List<string> GetAdditionalProperties(Guid analystGuid)
    {
      var additionalPropertiesList = new List<string>
      {
        "Groups",
        "LastName",
        "FirstName",
        "Patronymic",
        "AdditionalInfo",
        "Channels"
      };

      if (analystGuid == ClientFaceUtils.CompleteAnalystId)
      {
        additionalPropertiesList.Add("Gender");
        additionalPropertiesList.Add("Age");
        additionalPropertiesList.Add("Emotion");
        additionalPropertiesList.Add("EmotionConfidence");
        additionalPropertiesList.Add("Similarity");
      }
      else if (analystGuid == ClientFaceUtils.LightAnalystId)
      {
        additionalPropertiesList.Add("Similarity");
      }
      else if (analystGuid == ClientFaceUtils.VisitorStatisticsId)
      {
        additionalPropertiesList.Clear();
        additionalPropertiesList.Add("Channels");
        additionalPropertiesList.Add("Gender");
        additionalPropertiesList.Add("Age");
        additionalPropertiesList.Add("Emotion");
        additionalPropertiesList.Add("EmotionConfidence");
      }

      return additionalPropertiesList;
    }

    /// <summary>
    /// Splits the page setup's PageHeight, less both side margins, evenly across all columns; with
    /// four columns each one gets a quarter of that span.
    /// </summary>
    private float GetTableColumnWidth(Table table)
    {
      var document = table.Document;
      return ((float)document.DefaultPageSetup.PageHeight - (float)document.DefaultPageSetup.LeftMargin - (float)document.DefaultPageSetup.RightMargin)/ table.Columns.Count;
    }

    private void AddTableHeaderRow(Table table, IEnumerable<PropertyInfo> propertyInfos)
    {
      // Add header row...
      var row = AddPaddedRow(table);
      // HeadingFormat makes MigraDoc repeat this row at the top of every page the table spans. The
      // row uses bold, centred text on a light grey background of RGB 220.
      row.HeadingFormat = true;
      row.Format.Alignment = ParagraphAlignment.Center;
      row.VerticalAlignment = VerticalAlignment.Center;
      row.Format.Font.Bold = true;
      row.Shading.Color = new Color(220, 220, 220);
      var cellIndex = 0;
      foreach (var propertyInfo in propertyInfos)
      {
        if (IsIncludeProperty(propertyInfo.Name))
        {
          var localizedName = GetLocalizedPropertyName(propertyInfo.Name);
          row.Cells[cellIndex].AddParagraph(localizedName);
          cellIndex++;
        }
      }
    }

    /// <summary>
    /// Uses the same branches as IsIncludeProperty; every name GetAdditionalProperties returns is a
    /// key in localizations, and TimeUtc is resolved by its index into
    /// correspondingLocalizationStrings.
    /// </summary>
    private string GetLocalizedPropertyName(string propertyName)
    {
      var analystSpecificProperties = new List<string> { "TimeUtc" };
      var additionalProperties = GetAdditionalProperties(_pluginGuid);
      var correspondingLocalizationStrings = new List<string> { Localization.Strings.FaceRecognitionPlugin.Time };
      var localizations = new Dictionary<string, string>
      {
        {"Groups", Localization.Strings.FaceRecognitionPlugin.Groups},
        {"LastName", Localization.Strings.FaceRecognitionPlugin.lastName},
        {"FirstName", Localization.Strings.FaceRecognitionPlugin.firstName},
        {"Patronymic", Localization.Strings.FaceRecognitionPlugin.patronymic},
        {"AdditionalInfo", Localization.Strings.FaceRecognitionPlugin.additionalInfo},
        {"Channels", Localization.Strings.FaceRecognitionPlugin.Channels},
        {"Gender", Localization.Strings.FaceRecognitionPlugin.Reports.Gender},
        {"Age", Localization.Strings.FaceRecognitionPlugin.Reports.Age},
        {"Emotion", Localization.Strings.FaceRecognitionPlugin.Emotion},
        {"EmotionConfidence", Localization.Strings.FaceRecognitionPlugin.EmotionConfidence},
        {"Similarity", Localization.Strings.FaceRecognitionPlugin.Reports.Accuracy}
      };
      if (analystSpecificProperties.Contains(propertyName))
      {
        return correspondingLocalizationStrings[analystSpecificProperties.IndexOf(propertyName)];
      }
      if (!_isShortFormat && additionalProperties.Contains(propertyName))
      {
        return localizations[propertyName];
      }
      return propertyName;
    }

    private void AddTableColumns(Table table, IEnumerable<PropertyInfo> propertyInfos)
    {
      // Create the item table
      foreach (var propertyInfo in propertyInfos)
      {
        if (IsIncludeProperty(propertyInfo.Name))
        {
          table.AddColumn();
        }
      }
    }

    /// <summary>
    /// Subtracts 4 from the column width to allow for borders before comparing. Text narrower than
    /// that goes in as a single paragraph, and anything else is wrapped. For example, a column 100
    /// wide gives a limit of 96, so text measuring 96 or more is split.
    /// </summary>
    private void AddTextToCell(Cell cell, string text, Document document, Unit cellMaxWidth, Unit fontsize)
    {
      var textWidth = GetTextWidth(text, document, fontsize);
      const int borderOffset = 4;
      var correctedCellWidth = cellMaxWidth.Value - borderOffset;
      if (textWidth < correctedCellWidth)
      {
        cell.AddParagraph(text);
      }
      else
      {
        SplitAndAddTextToCellInParts(cell, text, document, correctedCellWidth, fontsize);
      }
    }

    private void SplitAndAddTextToCellInParts(Cell cell, string text, Document document, double cellWidthLimit, Unit fontsize)
    {
      if (text.Contains(","))
      {
        // The lookbehind split keeps each comma at the end of its piece: "a,b,c" becomes "a,",
        // "b," and "c". Each piece is wrapped separately, so a new paragraph starts after every
        // comma.
        var parts = Regex.Split(text, @"(?<=[,])");
        foreach (var part in parts)
        {
          AddTextToCellInParts(cell, part, cellWidthLimit, fontsize, document);
        }
      }
      else
      {
        AddTextToCellInParts(cell, text, cellWidthLimit, fontsize, document);
      }
    }

    /// <summary>
    /// Grows a line one character at a time and measures the line with that character added. It
    /// breaks when the width would exceed the limit, or when the width is past half the limit and
    /// the character is whitespace or the line ends with a comma. For example, with a limit of 96,
    /// a line measuring 50 breaks at the next space, so lines end at word gaps instead of mid-word.
    /// </summary>
    private void AddTextToCellInParts(Cell cell, string text, double cellWidthLimit, Unit fontsize, Document document)
    {
      var currentLine = new StringBuilder();
      foreach (var c in text)
      {
        var newText = string.Format("{0}{1}", currentLine, c);

        var textWidth = GetTextWidth(newText, document, fontsize);

        var isNextPartOfText = currentLine.ToString().EndsWith(",");

        var isCellOverLimit = textWidth > cellWidthLimit;
        var isCellOverHalfLimitByWhitespace = textWidth > (cellWidthLimit / 2) && (char.IsWhiteSpace(c) || isNextPartOfText);
        var cellCanBeDividedBy = isCellOverLimit || isCellOverHalfLimitByWhitespace;
        if (cellCanBeDividedBy)
        {
          var textToAdd = currentLine.ToString().Trim();
          cell.AddParagraph(textToAdd);
          currentLine.Clear();
        }
        // A whitespace character at a break point is dropped; any other character that triggered a
        // break becomes the first character of the next line.
        if (!char.IsWhiteSpace(c) || !cellCanBeDividedBy)
        {
          currentLine.Append(c);
        }
      }
      // Whatever remains after the loop becomes the final paragraph, unless it is empty after
      // trimming.
      var lastTextToAdd = currentLine.ToString().Trim();
      if (string.IsNullOrEmpty(lastTextToAdd))
      {
        return;
      }
      cell.AddParagraph(lastTextToAdd);
    }

    /// <summary>
    /// Creates a throwaway PdfDocument and page on each call only to obtain an XGraphics for
    /// measuring. During wrapping this happens once per character. The font name comes from the
    /// Table style and the size from the argument.
    /// </summary>
    private double GetTextWidth(string text, Document document, Unit fontsize)
    {
      double textWidth;
      using(var pdf = new PdfDocument())
      {
        var page = pdf.AddPage();
        var gfx = XGraphics.FromPdfPage(page);
        var style = document.Styles[TableStyle];
        var font = new XFont(style.Font.Name, (double)fontsize);
        textWidth = gfx.MeasureString(text, font).Width;
      }
      return textWidth;
    }
  }
}
