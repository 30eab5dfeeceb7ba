/*
 * Turns a list of objects into an .xls workbook (NPOI HSSF) or semicolon-separated text, with one
 * row per object and one column per public property read by reflection. IsIncludeProperty picks
 * the columns and GetRussianPropertyName gives their captions. For AutoVPRSExportResult only a
 * fixed set of properties is kept, and short format keeps just time, plate text and groups; for
 * any other T every property is kept under its raw name. Both exports walk the same property
 * array, so header captions line up with values. CSV can be returned as a string or bytes, or
 * written or appended to a file.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Reflection;
using System.Text;
using Localization;
using Strings = Localization.Strings;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using AutoVPRSPlugin;

namespace PlateRecognition.Common.Export
{
    public class AutoVPRSExportCsvAndXls<T> where T : class
    {
        /// <summary>
        /// Public, so the list can be replaced between exports; each export reads it afresh.
        /// </summary>
        public List<T> Objects;

        /// <summary>
        /// Only matters when T is AutoVPRSExportResult.
        /// </summary>
        private readonly bool _isShortFormat;

        public AutoVPRSExportCsvAndXls(List<T> objects, bool isShortFormat)
        {
            Objects = objects;
            _isShortFormat = isShortFormat;
        }

        public HSSFWorkbook ExportXls(bool includeHeaderLine)
        {
            var workbook = new HSSFWorkbook();

            var sheet = workbook.CreateSheet(Strings.AutoVPRSPlugin.ExportControlMain.Sheet);

            var currentContentRow = 0;
            var currentContentColumn = 0;

            // The same array drives the header and every row, so a column keeps its position
            // across rows.
            var properties = typeof(T).GetProperties();
            if (includeHeaderLine)
            {
                IRow headerRow = sheet.CreateRow(currentContentRow);

                foreach (var prop in properties)
                {
                    if (IsIncludeProperty(prop.Name))
                    {
                        headerRow.CreateCell(currentContentColumn).SetCellValue(GetRussianPropertyName(prop.Name));
                        currentContentColumn++;
                    }
                }
                currentContentRow++;
            }

            foreach (var obj in Objects)
            {
                IRow row = sheet.CreateRow(currentContentRow);
                // Columns restart at zero for each object; only included properties advance the
                // column index.
                currentContentColumn = 0;
                foreach (var prop in properties)
                {
                    if (IsIncludeProperty(prop.Name))
                    {
                        var cell = row.CreateCell(currentContentColumn);
                        var value = prop.GetValue(obj, null);
                        // Dates are converted to local time and stored as text in the current
                        // culture's format, not as date cells; ToLocalTime treats a value of
                        // Unspecified kind as UTC.
                        if (value is DateTime)
                        {
                            var date = (DateTime)value;
                            date = date.ToLocalTime();
                            cell.SetCellValue(date.ToString());
                        }
                        else if (value is double || value is float)
                        {
                            // Only double and float become numeric cells; ints, decimals and other
                            // values fall through to text.
                            cell.SetCellType(CellType.Numeric);
                            cell.SetCellValue(Convert.ToDouble(value));
                        }
                        else
                        {
                            // A null value gives a cell set to a null string.
                            cell.SetCellValue(value == null ? null : value.ToString());
                        }
                        currentContentColumn++;
                    }
                }
                currentContentRow++;
            }
            return workbook;
        }

        public void ExportXlsToFile(string path)
        {
            // File export always writes a header; FileMode.Create overwrites an existing file.
            var wb = ExportXls(true);

            using (var fs = new FileStream(path, FileMode.Create))
            {
                wb.Write(fs);
            }
        }

        public bool IsIncludeProperty(string propertyName)
        {
            if (typeof(T) == typeof(AutoVPRSExportResult))
            {
                // These three columns appear in both formats; the second list is added only when
                // not in short format.
                var longFormatOnly = new List<string>
                                         {
                                             "TimeUtc", 
                                             "PlateText", 
                                             "Groups", 
                                         };

                var shortForrmatEngoug = new List<string>
                                       {
                                             "PlateTextFormat",
                                             "LastName",
                                             "FirstName",
                                             "Patronymic",
                                             "CarBrand",
                                             "CarColor",
                                             "Channels",
                                             "Direction"
                                       };

                if (longFormatOnly.Contains(propertyName))
                    return true;

                // Any property in neither list, such as Reliability or Speed, is never exported.
                if (!_isShortFormat && shortForrmatEngoug.Contains(propertyName))
                    return true;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Captions come from parallel lists matched by index; for example, "Groups" sits at index
        /// 2 and maps to Archive.Groups, so each caption list must keep the order of its name list.
        /// </summary>
        public string GetRussianPropertyName(string propertyName)
        {
            if (typeof(T) == typeof(AutoVPRSExportResult))
            {
                var longFormatOnly = new List<string>
                                         {
                                             "TimeUtc", 
                                             "PlateText", 
                                             "Groups", 
                                         };

                var shortForrmatEngoug = new List<string>
                                       {
                                             "PlateTextFormat",
                                             "LastName",
                                             "FirstName",
                                             "Patronymic",
                                             "CarBrand",
                                             "CarColor",
                                             "Channels",
                                             "Direction"
                                       };

                var longFormatOnlyRussian = new List<string>
                                                {
                                                    Strings.AutoVPRSPlugin.Archive.LocalPlateTime,
                                                    Strings.AutoVPRSPlugin.Archive.CarPlateText,
                                                    Strings.AutoVPRSPlugin.Archive.Groups
                                                };

                var shortForrmatEngougRussian = new List<string>
                                       {
                                           Strings.AutoVPRSPlugin.Archive.FormatPlate,
                                           Strings.AutoVPRSPlugin.PlateEvent.LastName,
                                           Strings.AutoVPRSPlugin.PlateEvent.FirstName,
                                           Strings.AutoVPRSPlugin.PlateEvent.Patronymic,
                                           Strings.AutoVPRSPlugin.Catalog.Model,
                                           Strings.AutoVPRSPlugin.Archive.CarColor,
                                           Strings.AutoVPRSPlugin.Archive.ChannelName,
                                           Strings.AutoVPRSPlugin.Archive.Direction
                                       };

                if (longFormatOnly.Contains(propertyName))
                    return longFormatOnlyRussian[longFormatOnly.IndexOf(propertyName)];

                if (!_isShortFormat && shortForrmatEngoug.Contains(propertyName))
                    return shortForrmatEngougRussian[shortForrmatEngoug.IndexOf(propertyName)];

                // Names outside both lists, or excluded in short format, fall back to the raw
                // property name.
                return propertyName;
            }

            return propertyName;

        }

        public string ExportCsv(bool includeHeaderLine = true)
        {
            var sb = new StringBuilder();
            var properties = typeof(T).GetProperties();
            if (includeHeaderLine)
            {
                foreach (var prop in properties)
                {
                    if (IsIncludeProperty(prop.Name))
                    {
                        sb.Append(GetRussianPropertyName(prop.Name)).Append(";");
                    }
                }
                // Drops the separator after the last caption before ending the line.
                sb.Remove(sb.Length - 1, 1).AppendLine();
            }
            foreach (var obj in Objects)
            {
                foreach (var prop in properties)
                {
                    if (IsIncludeProperty(prop.Name))
                    {
                        sb.Append(MakeValueCsvFriendly(prop.GetValue(obj, null))).Append(";");
                    }
                }
                // Each row likewise loses its trailing separator and ends with a line break.
                sb.Remove(sb.Length - 1, 1).AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Rows are written without a header line, always at the file's end; FileMode.Append
        /// creates the file when it is missing. Any exception is caught and reported as false.
        /// </summary>
        public bool ExportCsvToFile(string path, bool append)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                // FileShare.Read lets other readers open the file while it is being written.
                fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
                // A StreamWriter writes the UTF-8 byte order mark only when the stream is at
                // position zero, so appending to a non-empty file adds none mid-file.
                sw = new StreamWriter(fs, Encoding.UTF8);
                sw.Write(ExportCsv(false));
                sw.Flush();
                // The writer closes the stream; closing the stream first would make the writer's
                // own flush throw.
                sw.Dispose();
                fs.Dispose();
            }
            catch (Exception)
            {
                // Only the stream is closed: the writer would flush into it and throw again.
                if (fs != null)
                    fs.Dispose();
                return false;
            }

            return true;
        }

        public void ExportCsvToFile(string path)
        {
            // Overwrites the whole file, this time with a header line.
            System.IO.File.WriteAllText(path, ExportCsv(true), Encoding.UTF8);
        }

        public byte[] ExportCsvToBytes()
        {
            // Encoding.GetBytes emits no byte order mark, unlike the file export above.
            return Encoding.UTF8.GetBytes(ExportCsv(true));
        }

        /// <summary>
        /// Converts one value to CSV text: null and SQL null values become empty fields.
        /// </summary>
        private string MakeValueCsvFriendly(object value)
        {
            if (value == null)
                return "";
            if (value is INullable && ((INullable)value).IsNull)
                return "";

            if (value is DateTime)
            {
                var date = (DateTime)value;
                date = date.ToLocalTime();
                // CSV dates use this fixed local-time pattern, unlike the XLS cells, which use the
                // culture's default.
                return date.ToString("dd_MM_yyyy HH.mm.ss.fff");
            }
            string output = value.ToString();

            // Quoting is triggered by commas, semicolons (the field separator), quotes or line breaks.
            // Embedded quotes are doubled, so a"b becomes "a""b".
            if (output.Contains(",") || output.Contains(";") || output.Contains("\"") || output.Contains("\n") || output.Contains("\r"))
                output = '"' + output.Replace("\"", "\"\"") + '"';

            return output;
        }
    }
}
