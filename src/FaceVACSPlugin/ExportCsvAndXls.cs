/*
 * Turns a list of objects into a spreadsheet or semicolon-separated text by reflecting over the
 * public properties of T, with one row per object and one column per included property.
 * IsIncludeProperty and GetRussianPropertyName are consulted for every property in both formats,
 * so together they decide the columns and the header texts. For ExportResult they keep only the
 * time column in short format, plus six person and channel columns otherwise. Any other T exports
 * every property under its own name. Dates become local time in both formats.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Reflection;
using System.Text;
using NPOI.HSSF.UserModel;
using Localization;
using Strings = Localization.Strings;
using NPOI.SS.UserModel;

namespace FaceVACSPlugin
{
    public class ExportCsvAndXls<T> where T : class
    {
        /// <summary>
        /// Read at each export call, so changing the list between calls changes the output.
        /// </summary>
        public List<T> Objects;
        private readonly bool _isShortFormat;

        public ExportCsvAndXls(List<T> objects, bool isShortFormat)
        {
            Objects = objects;
            _isShortFormat = isShortFormat;
        }

        public HSSFWorkbook ExportXls(bool includeHeaderLine)
        {
            var workBook = new HSSFWorkbook();
            ISheet sheet = workBook.CreateSheet(Strings.FaceRecognitionPlugin.Export);

            int rowNumber = 0;
            int cellNumber;

            // Header and data rows walk the same property list with the same filter, so each data
            // cell lines up with its header cell.
            IList<PropertyInfo> props = typeof(T).GetProperties();
            if (includeHeaderLine)
            {
                IRow row = sheet.CreateRow(rowNumber);
                cellNumber = 0;
                foreach (PropertyInfo prop in props)
                {
                    if (IsIncludeProperty(prop.Name))
                    {
                        row.CreateCell(cellNumber).SetCellValue(GetRussianPropertyName(prop.Name));
                        cellNumber++;
                    }
                }
                rowNumber++;
            }

            foreach (T obj in Objects)
            {
                IRow row = sheet.CreateRow(rowNumber);
                cellNumber = 0;
                foreach (PropertyInfo prop in props)
                {
                    if (IsIncludeProperty(prop.Name))
                    {
                        var newCell = row.CreateCell(cellNumber);

                        var val = prop.GetValue(obj, null);
                        if (val is DateTime)
                        {
                            var date = (DateTime) val;
                            // ToLocalTime treats an Unspecified kind as UTC and leaves Local
                            // values unchanged; the date is stored as text in the culture's
                            // default format, not as a spreadsheet date.
                            date = date.ToLocalTime();
                            newCell.SetCellValue(date.ToString());
                        }
                        else if (val is double || val is float)
                        {
                            // Only double and float become numeric cells; integers and decimals
                            // fall through to the text branch below.
                            newCell.SetCellType(CellType.Numeric);
                            newCell.SetCellValue(Convert.ToDouble(val));
                        }
						else
                            newCell.SetCellValue(val?.ToString());

                        cellNumber++;
                    }
                }
                rowNumber++;
            }
            return workBook;
        }

        /// <summary>
        /// Always writes the header and replaces any existing file at path.
        /// </summary>
        public void ExportXlsToFile(string path)
        {
            HSSFWorkbook workBook = ExportXls(true);
            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                workBook.Write(fileStream);
            }
        }


        public bool IsIncludeProperty(string propertyName)
        {
            // Names are compared exactly, so a renamed ExportResult property silently drops out of
            // the export.
            if (typeof (T) == typeof (ExportResult))
            {
                var includeList = new List<string>();
                includeList.Add("TimeUtc");

                var listForLongFormat = new List<string>
                {
                    "Groups",
                    "LastName",
                    "FirstName",
                    "Patronymic",
                    "AdditionalInfo",
                    "Channels"
                };

                if (includeList.Contains(propertyName))
                    return true;
                if (!_isShortFormat && listForLongFormat.Contains(propertyName))
                    return true;
                return false;
            }
            return true;
        }

        public string GetRussianPropertyName(string propertyName)
        {
            if (typeof (T) == typeof (ExportResult))
            {
                var properties = new List<string> {"TimeUtc"};
                var longFormatProperties = new List<string>
                {
                    "Groups",
                    "LastName",
                    "FirstName",
                    "Patronymic",
                    "AdditionalInfo",
                    "Channels"
                };


                // Each localized name sits at the same index as its property name in the parallel
                // list, so both lists must be reordered together; for example, Patronymic is index
                // 3 in both.
                var russianNames = new List<string>{Strings.FaceRecognitionPlugin.Time};
                var russianNamesLongFormat = new List<string>
                {
                    Strings.FaceRecognitionPlugin.Groups,
                    Strings.FaceRecognitionPlugin.lastName,
                    Strings.FaceRecognitionPlugin.firstName,
                    Strings.FaceRecognitionPlugin.patronymic,
                    Strings.FaceRecognitionPlugin.additionalInfo,
                    Strings.FaceRecognitionPlugin.Channels
                };
                if (properties.Contains(propertyName))
                    return russianNames[properties.IndexOf(propertyName)];
                if (!_isShortFormat && longFormatProperties.Contains(propertyName))
                    return russianNamesLongFormat[longFormatProperties.IndexOf(propertyName)];
                // Unknown properties, and long-format ones in short format, fall back to the raw
                // property name.
                return propertyName;
            }
            return propertyName;
        }


        public string ExportCsv(bool includeHeaderLine = true)
        {
            var sb = new StringBuilder();
            IList<PropertyInfo> props = typeof (T).GetProperties();

            if (includeHeaderLine)
            {
                foreach (PropertyInfo prop in props)
                {
                    if (IsIncludeProperty(prop.Name))
                    {
                        sb.Append(GetRussianPropertyName(prop.Name)).Append(';');
                    }
                }
                // Drops the semicolon left after the last column before ending the line.
                sb.Remove(sb.Length - 1, 1).AppendLine();
            }

            foreach (T obj in Objects)
            {
                foreach (PropertyInfo prop in props)
                {
                    if (IsIncludeProperty(prop.Name))
                        sb.Append(MakeValueCsvFriendly(prop.GetValue(obj, null))).Append(';');
                }
                // Each data row gets the same trimming, so it has as many fields as the header.
                sb.Remove(sb.Length - 1, 1).AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Always appends rows without a header, whatever the append argument, and returns false
        /// if writing failed.
        /// </summary>
        public bool ExportCsvToFile(string path, bool append)
        {

            FileStream stream = null;
            StreamWriter writer = null;
            try
            {
                // FileMode.Append creates the file when it is missing and writes at its end; the
                // UTF-8 writer emits a byte-order mark only at position zero, that is, into a new
                // or empty file.
                stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
                writer = new StreamWriter(stream, Encoding.UTF8);
                writer.Write(ExportCsv(false));

                writer.Flush();
                // The writer closes the stream; closing the stream first would make the writer's
                // own flush throw.
                writer.Dispose();
                stream.Dispose();
            }
            catch (Exception)
            {
                // Only the stream is closed: the writer would flush into it and throw again.
                if (stream != null)
                    stream.Dispose();
                // Returns false on any failure, including an inaccessible path or a file held open
                // for writing elsewhere.
                return false;
            }

            return true;

        }

        public void ExportCsvToFile(string path)
        {
            // Overwrites the file with the header and rows; File.WriteAllText with Encoding.UTF8
            // puts a byte-order mark at the start.
            File.WriteAllText(path, ExportCsv(), Encoding.UTF8);
        }

        public byte[] ExportCsvToBytes()
        {
            // Includes the header; GetBytes adds no byte-order mark, unlike the file overload
            // above.
            return Encoding.UTF8.GetBytes(ExportCsv());
        }

        private string MakeValueCsvFriendly(object value)
        {
            if (value == null) return "";
            // SqlTypes values such as SqlString.Null report IsNull instead of being null
            // references, so both give an empty field.
            if (value is INullable && ((INullable) value).IsNull) return "";

            if (value is DateTime)
            {
                var date = (DateTime) value;
                date = date.ToLocalTime();
                // Converted to local time as in the XLS export, but with a fixed,
                // culture-independent day_month_year pattern and a dotted time, so the value needs
                // no quoting.
                return date.ToString("dd_MM_yyyy HH.mm.ss.fff");
            }

            string output = value.ToString();

            // Values containing a comma, semicolon, quote or line break are quoted, with inner quotes doubled,
            // for example a"b becomes "a""b".
            if (output.Contains(",") || output.Contains(";") || output.Contains("\"") || output.Contains("\n") || output.Contains("\r"))
                output = '"' + output.Replace("\"", "\"\"") + '"';

            return output;
        }
    }
}
