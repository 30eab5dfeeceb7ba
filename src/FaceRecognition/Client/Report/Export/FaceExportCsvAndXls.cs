/*
 * Turns a list of objects into spreadsheet output by reading T's public properties through
 * reflection. ExportXls builds an NPOI workbook with one row per object, ExportCsv builds
 * semicolon-separated text, and the file methods write either result to disk. Both formats walk
 * the same property array and pass each name through IsIncludeProperty, so the header and every
 * data row get the same columns in the same order. For FaceExportResult, the short-format flag and
 * the plugin GUID (via GetAdditionalProperties) narrow the columns, and GetLocalizedPropertyName
 * supplies the header text; for any other T every property is written under its raw name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FaceRecognition.Client.Common;
using NPOI.HSSF.UserModel;

namespace FaceRecognition.Client.Report.Export
{
  internal class FaceExportCsvAndXls<T> where T : class
  {
    /// <summary>
    /// Stored as the caller's list reference, so later changes to that list show up in subsequent
    /// exports.
    /// </summary>
    private readonly List<T> _objects;
    private readonly bool _isShortFormat;
    private readonly bool _exportInBackwardOrder;
    private readonly Guid _pluginGuid;

    public FaceExportCsvAndXls(List<T> objects, bool isShortFormat, bool exportInBackwardOrder, Guid pluginGuid)
    {
      _objects = objects;
      _isShortFormat = isShortFormat;
      _exportInBackwardOrder = exportInBackwardOrder;
      _pluginGuid = pluginGuid;
    }

    /// <summary>
    /// With a header, row 0 holds the column names and data starts at row 1; without one, data
    /// starts at row 0. Each object gets one row and each included property one cell, counted by
    /// cellNumber.
    /// </summary>
    public HSSFWorkbook ExportXls(bool includeHeaderLine)
    {
      var hssfWorkbook = new HSSFWorkbook();

      var excelSheet = hssfWorkbook.CreateSheet(Localization.Strings.FaceRecognitionPlugin.Export);
      var rownum = 0;
      var headerCellNumber = 0;
      var propertyInfos = typeof(T).GetProperties();
      if (includeHeaderLine)
      {
        var headerRow = excelSheet.CreateRow(rownum);
        headerCellNumber = 0;
        foreach (var propertyInfo in propertyInfos)
        {
          if (IsIncludeProperty(propertyInfo.Name))
          {
            headerRow.CreateCell(headerCellNumber).SetCellValue(GetLocalizedPropertyName(propertyInfo.Name));
            headerCellNumber++;
          }
        }
        rownum++;
      }
      // AsEnumerable makes this call LINQ's Reverse, which yields a reversed sequence and leaves
      // _objects in its stored order; List.Reverse would reorder the stored list in place.
      var enumerable = !_exportInBackwardOrder ? _objects : _objects.AsEnumerable().Reverse();
      foreach (var faceObject in enumerable)
      {
        var dataRow = excelSheet.CreateRow(rownum);
        var cellNumber = 0;
        foreach (var propertyInfo in propertyInfos)
        {
          if (IsIncludeProperty(propertyInfo.Name))
          {
            var xlsCell = dataRow.CreateCell(cellNumber);
            var value = propertyInfo.GetValue(faceObject, null);
            // Dates are shifted to local time and stored as text in the current culture's default
            // format, not as spreadsheet date cells.
            if (value is DateTime)
            {
              var dateTimeValue = (DateTime)value;
              dateTimeValue = dateTimeValue.ToLocalTime();
              xlsCell.SetCellValue(dateTimeValue.ToString());
            }
            else if (value is double || value is float)
            {
              // Only double and float values become numeric cells; integers and all other types
              // fall through to text.
              xlsCell.SetCellType(NPOI.SS.UserModel.CellType.Numeric);
              xlsCell.SetCellValue(Convert.ToDouble(value));
            }
            else
            {
              // A null property value is passed on as a null string rather than the text of an
              // empty value.
              xlsCell.SetCellValue(value != null ? value.ToString() : null);
            }
            cellNumber++;
          }
        }
        rownum++;
      }

      return hssfWorkbook;
    }

    /// <summary>
    /// FileMode.Create replaces any existing file at the path, and this overload always writes the
    /// header row.
    /// </summary>
    public void ExportXlsToFile(string path)
    {
      var xlsWorkBook = ExportXls(true);
      using (var stream = new FileStream(path, FileMode.Create))
      {
        xlsWorkBook.Write(stream);
      }
    }

    /// <summary>
    /// For FaceExportResult, TimeUtc is always included; any other name is included only in long
    /// format and only if GetAdditionalProperties lists it for the plugin GUID. In long format the
    /// light analyst GUID allows TimeUtc plus seven names, visitor statistics TimeUtc plus five,
    /// and the complete analyst TimeUtc plus eleven. Any other T includes every property.
    /// </summary>
    public bool IsIncludeProperty(string propertyName)
    {
      if (typeof (T) == typeof (FaceExportResult))
      {
        var analystSpecificProperties = new List<string> {"TimeUtc"};
        // The list is rebuilt on every call, and this method runs once per property for the header
        // and for every data row.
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

      return true;
    }

    /// <summary>
    /// Uses the same branches as IsIncludeProperty, so every included name gets a localized header.
    /// TimeUtc is resolved by its index into correspondingLocalizationStrings, so the two lists
    /// must stay equal in length and order. Every name GetAdditionalProperties can return is a key
    /// in localizations, so the dictionary lookup does not throw for an included name.
    /// </summary>
    public string GetLocalizedPropertyName(string propertyName)
    {
      if (typeof (T) == typeof (FaceExportResult))
      {
        var analystSpecificProperties = new List<string> {"TimeUtc"};
        var additionalProperties = GetAdditionalProperties(_pluginGuid);
        var correspondingLocalizationStrings = new List<string> {Localization.Strings.FaceRecognitionPlugin.Time};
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
        // Names that are not included fall back to the raw property name.
        return propertyName;
      }
      return propertyName;
    }

    /// <summary>
    /// Each field is appended with a trailing ';' and the last character of the line is then
    /// removed, so three values produce a;b;c followed by a line break.
    /// </summary>
    public string ExportCsv(bool includeHeaderLine = true)
    {
      var csvText = new StringBuilder();
      var propertyInfos = typeof (T).GetProperties();
      if (includeHeaderLine)
      {
        foreach (var propertyInfo in propertyInfos)
        {
          if (IsIncludeProperty(propertyInfo.Name))
          {
            csvText.Append(GetLocalizedPropertyName(propertyInfo.Name)).Append(";");
          }
        }
        // Removes the separator left after the last header column before ending the header line.
        csvText.Remove(csvText.Length - 1, 1).AppendLine();
      }
      var enumerable = !_exportInBackwardOrder ? _objects : _objects.AsEnumerable().Reverse();
      foreach (var faceObject in enumerable)
      {
        foreach (var propertyInfo in propertyInfos)
        {
          if (IsIncludeProperty(propertyInfo.Name))
          {
            // Unlike the XLS path, every value here goes through MakeValueCsvFriendly, which
            // handles nulls, dates and quoting.
            csvText.Append(MakeValueCsvFriendly(propertyInfo.GetValue(faceObject, null))).Append(";");
          }
        }
        csvText.Remove(csvText.Length - 1, 1).AppendLine();
      }
      return csvText.ToString();
    }

    /// <summary>
    /// Opens the file in append mode, which creates it if absent and lets other readers share it,
    /// and writes data rows only with no header. Repeated calls therefore add rows beneath a header
    /// written earlier. Returns false if any step throws and true otherwise.
    /// </summary>
    public bool ExportCsvToFile(string path, bool append)
    {
      FileStream outStream = null;
      StreamWriter streamWriter = null;
      try
      {
        outStream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
        streamWriter = new StreamWriter(outStream, Encoding.UTF8);
        streamWriter.Write(ExportCsv(false));
        streamWriter.Flush();
        outStream.Dispose();
        streamWriter.Dispose();
      }
      catch (Exception)
      {
        // Either object may still be null, depending on which step threw, so each one is checked
        // before it is disposed.
        if (outStream != null)
        {
          outStream.Dispose();
        }
        if (streamWriter != null)
        {
          streamWriter.Dispose();
        }
        return false;
      }

      return true;
    }

    /// <summary>
    /// Overwrites the file with a header line plus all rows, encoded as UTF-8.
    /// </summary>
    public void ExportCsvToFile(string path)
    {
      File.WriteAllText(path, ExportCsv(), Encoding.UTF8);
    }

    /// <summary>
    /// Maps null and SQL-null values to empty fields and dates to local time in a fixed pattern
    /// that uses only underscores, dots and a space. Every other value goes through ToString and is
    /// then quoted where needed.
    /// </summary>
    private string MakeValueCsvFriendly(object value)
    {
      if (value == null)
      {
        return "";
      }
      // Covers System.Data.SqlTypes values such as SqlString, whose IsNull flag marks a database
      // null.
      if (value is INullable && ((INullable) value).IsNull)
      {
        return "";
      }
      if (value is DateTime)
      {
        var dateTimeValue = (DateTime) value;
        dateTimeValue = dateTimeValue.ToLocalTime();
        return dateTimeValue.ToString("dd_MM_yyyy HH.mm.ss.fff");
      }
      var cell = value.ToString();
      // Values containing a separator, quote, comma or line break are wrapped in quotes, with inner quotes
      // doubled. For example, a"b;c becomes "a""b;c".
      if (cell.Contains(",") || cell.Contains("\"") || cell.Contains(";") || cell.Contains("\n") || cell.Contains("\r"))
      {
        cell = "\"" + cell.Replace("\"", "\"\"") + "\"";
      }
      return cell;
    }

    /// <summary>
    /// Starts from six identity columns and adjusts them by plugin GUID. The complete analyst adds
    /// five attribute columns, the light analyst adds Similarity, and visitor statistics replaces
    /// the list with Channels plus four attributes. Any other GUID keeps the base six, and a fresh
    /// list is returned on every call.
    /// </summary>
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
        // Visitor statistics drops the identity names, so groups and personal names never appear
        // for that plugin.
        additionalPropertiesList.Clear();
        additionalPropertiesList.Add("Channels");
        additionalPropertiesList.Add("Gender");
        additionalPropertiesList.Add("Age");
        additionalPropertiesList.Add("Emotion");
        additionalPropertiesList.Add("EmotionConfidence");
      }

      return additionalPropertiesList;
    }
  }
}
