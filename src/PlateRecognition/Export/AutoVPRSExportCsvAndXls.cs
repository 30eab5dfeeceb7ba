/*
 * Exports a list of objects of any class either as a spreadsheet sheet or as semicolon-separated
 * text, taking columns from the public properties of T by reflection. IsIncludedProperty and
 * GetRussianPropertyName decide which properties become columns and what header text they get. For
 * AutoVPRSExportResult only a short or a full set of columns is used; for any other type every
 * property is used. Both exporters walk the list forwards or, if asked, in reverse, and write
 * DateTime values in local time. The file and byte methods wrap ExportXls and ExportCsv.
 */
using PlateRecognition.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OfficeOpenXml;
using System.IO;
using PlateRecognition;
using System.Reflection;
using AutoVPRSPlugin;

namespace PlateRecognition.Export
{
    public class AutoVPRSExportCsvAndXls<T> where T: class
    {
        /// <summary>
        /// Public and read at export time, so changes made after construction are exported; the
        /// list passed in is stored as is, not copied.
        /// </summary>
        public List<T> Objects;
        private readonly bool _isShortFormat;
        private readonly bool _exportInBackwardOrder;

        public AutoVPRSExportCsvAndXls(List<T> objects, bool isShortFormat, bool exportInBackwardOrder)
        {
            this.Objects = objects;
            _isShortFormat = isShortFormat;
            _exportInBackwardOrder = exportInBackwardOrder;
        }

        /// <summary>
        /// Adds a new sheet to the given package, then writes an optional header row and one row
        /// per object. Columns are numbered only for included properties, so excluded ones leave no
        /// gaps; for AutoVPRSExportResult in short format at most three columns are filled.
        /// </summary>
        public void ExportXls(ExcelPackage package, bool includeHeaderLine)
        {
            ExcelWorksheet sheet = package.Workbook.Worksheets.Add(Localization.Strings.AutoVPRSPlugin.ExportControlMain.Sheet);
            int currentRow = 1;
            int currentColumn;

            IList<PropertyInfo> props = typeof(T).GetProperties();
            // Sized by the count of all properties and one extra row for a header, even when fewer
            // columns are included or no header is written.
            ExpandSheetIfNeeded(sheet, Objects.Count+1, props.Count);

            if (includeHeaderLine)
            {
                currentColumn = 1; 
                foreach (PropertyInfo prop in props)
                {
                    if (IsIncludedProperty(prop.Name))
                    {
                        sheet.Cells[currentRow, currentColumn].Value = GetRussianPropertyName(prop.Name);
                        currentColumn++;
                    }
                }
                currentRow++;
            }

            // Reverse<T>() is the LINQ extension: it yields a reversed sequence and leaves Objects
            // unchanged, whereas List.Reverse() would reorder the list in place.
            var collection = _exportInBackwardOrder ? Objects.Reverse<T>() : Objects;
            foreach (T item in collection)
            {
                currentColumn = 1; 
                foreach (PropertyInfo prop in props)
                {
                    if (IsIncludedProperty(prop.Name))
                    {
                        var value = prop.GetValue(item, null);
                        // DateTime values are written as local-time text, not as spreadsheet
                        // dates; ToLocalTime treats a value of Unspecified kind as UTC.
                        if (value is DateTime)
                        {
                            var dateTime = ((DateTime)value);
                            dateTime = dateTime.ToLocalTime();
                            sheet.Cells[currentRow, currentColumn].Value = dateTime.ToString();
                        }
                        else if (value is double || value is float)
                        {
                            // Floating-point values are stored as numbers. Everything else,
                            // integers included, becomes text, and a null value leaves the cell
                            // empty.
                            sheet.Cells[currentRow, currentColumn].Value = Convert.ToDouble(value);
                        }
                        else sheet.Cells[currentRow, currentColumn].Value = value?.ToString();
                        currentColumn++;
                    }
                }
                currentRow++;
            }
        }

        /// <summary>
        /// Deletes an existing file first so that ExcelPackage starts a new workbook instead of
        /// loading the old one. The FileInfo is recreated because a FileInfo keeps its cached state
        /// after Delete.
        /// </summary>
        public void ExportXlsToFile(string path)
        {
            var fi = new FileInfo(path);
            if (fi.Exists)
            {
                fi.Delete();
                fi = new FileInfo(path);
            }

            using (var package = new ExcelPackage(fi))
            {
                // This path always writes the header row, and the workbook metadata is set before
                // Save writes the package to the file.
                this.ExportXls(package, true);
                package.Workbook.Properties.Title = "Plate recognition report";
                package.Workbook.Properties.Author = "Macroscop";
                package.Workbook.Properties.Company = "Example Systems, LLC";
                package.Save();
            }
        }

        /// <summary>
        /// Any type other than AutoVPRSExportResult exports all its properties. For that type,
        /// TimeUtc, PlateText and Groups are always kept, the nine full-format columns only when
        /// the short format is off, and any other property is dropped.
        /// </summary>
        public bool IsIncludedProperty(string propertyName)
        {
            if (typeof(T) == typeof(AutoVPRSExportResult))
            {
                var fullVersionColumns = new List<string> { "PlateTextFormat", "LastName", "FirstName", "Patronymic", "CarBrand", "CarColor", "Channels", "Direction", "AdditionalInfo" };
                var commonSetOfColumns = new List<string> { "TimeUtc", "PlateText", "Groups" };
                
                if (commonSetOfColumns.Contains(propertyName)) return true;
                if (!_isShortFormat && fullVersionColumns.Contains(propertyName)) return true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Finds the localized header by position, because each name list runs parallel to its
        /// resource list; a new entry must go into both at the same index. Example: PlateText is
        /// index 1 in propNames, so it returns CarPlateText. Names not found come back unchanged.
        /// </summary>
        public string GetRussianPropertyName(string propertyName)
        {
            if (typeof(T) == typeof(AutoVPRSExportResult))
            {
                var propNames = new List<string> { "TimeUtc", "PlateText", "Groups" };
                var fullNames = new List<string> { "PlateTextFormat", "LastName", "FirstName", "Patronymic", "CarBrand", "CarColor", "Channels", "Direction", "AdditionalInfo" };
                var resourceNames = new List<string> { Localization.Strings.AutoVPRSPlugin.Archive.LocalPlateTime, Localization.Strings.AutoVPRSPlugin.Archive.CarPlateText, Localization.Strings.AutoVPRSPlugin.Archive.Groups };
                var resourcesNamesFull = new List<string> { Localization.Strings.AutoVPRSPlugin.Archive.FormatPlate, Localization.Strings.AutoVPRSPlugin.PlateEvent.LastName, Localization.Strings.AutoVPRSPlugin.PlateEvent.FirstName, Localization.Strings.AutoVPRSPlugin.PlateEvent.Patronymic, Localization.Strings.AutoVPRSPlugin.Catalog.Model, Localization.Strings.AutoVPRSPlugin.Archive.CarColor, Localization.Strings.AutoVPRSPlugin.Archive.ChannelName, Localization.Strings.AutoVPRSPlugin.Archive.Direction, Localization.Strings.AutoVPRSPlugin.Reports.AdditionalINfo };

                if (propNames.Contains(propertyName)) return resourceNames[propNames.IndexOf(propertyName)];
                if (!_isShortFormat && fullNames.Contains(propertyName)) return resourcesNamesFull[fullNames.IndexOf(propertyName)];

                return propertyName;
            }
            return propertyName;
        }

        /// <summary>
        /// Builds the whole text in memory: values separated by semicolons, one line per object,
        /// with the trailing separator removed before each line break.
        /// </summary>
        public string ExportCsv(bool includeHeaderLine = true)
        {
            var csvBuilder = new StringBuilder();

            IList<PropertyInfo> props = typeof(T).GetProperties();

            if (includeHeaderLine)
            {
                foreach (var prop in props)
                {
                    if (IsIncludedProperty(prop.Name))
                    {
                        csvBuilder.Append(GetRussianPropertyName(prop.Name)).Append(";");
                    }
                }
                csvBuilder.Remove(csvBuilder.Length - 1, 1).AppendLine();
            }

            var collection = _exportInBackwardOrder ? Objects.Reverse<T>() : Objects;

            foreach (T item in collection)
            {
                foreach (var prop in props)
                {
                    if (IsIncludedProperty(prop.Name))
                    {
                        csvBuilder.Append(MakeValueCsvFriendly(prop.GetValue(item, null))).Append(";");
                    }
                }
                csvBuilder.Remove(csvBuilder.Length - 1, 1).AppendLine();
            }

            return csvBuilder.ToString();
        }

        /// <summary>
        /// Opens the file for appending, creating it if absent, and writes rows without a header
        /// line; any exception is reported as false instead of being thrown.
        /// </summary>
        public bool ExportCsvToFile(string path, bool append)
        {
            try
            {
                using (var fileStream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    using (var sw = new StreamWriter(fileStream, Encoding.UTF8))
                    {
                        sw.Write(this.ExportCsv(false));
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites the file in UTF-8 with the header line and all rows.
        /// </summary>
        public void ExportCsvToFile(string path)
        {
            File.WriteAllText(path, this.ExportCsv(),Encoding.UTF8);
        }

        public byte[] ExportCsvToBytes()
        {
            return Encoding.UTF8.GetBytes(this.ExportCsv());
        }

        /// <summary>
        /// Turns one value into CSV text: null and SQL null values become empty, DateTime becomes
        /// local time in a fixed pattern, and other values use ToString. Text containing a comma,
        /// quote or line break is wrapped in quotes with inner quotes doubled, so say "hi" becomes
        /// "say ""hi""". Semicolons, the separator, are then replaced by commas, after the quoting
        /// check has run.
        /// </summary>
        private string MakeValueCsvFriendly(object value)
        {
            if (value == null) return "";
            if (value is System.Data.SqlTypes.INullable && ((System.Data.SqlTypes.INullable)value).IsNull) return "";

            if (value is DateTime)
            {
                var dateTime = ((DateTime)value);
                dateTime = dateTime.ToLocalTime();
                return dateTime.ToString("dd_MM_yyyy HH.mm.ss.fff");
            }

            string output = value.ToString();

            if (output.Contains(",") || output.Contains("\"") || output.Contains("\n") || output.Contains("\r"))
                output = '"' + output.Replace("\"", "\"\"") + '"';

            if (output.Contains(";"))
                output = output.Replace(";", ",");

            return output;
        }

        /// <summary>
        /// Inserts rows and columns at position 0 until the sheet's row and column counts reach the
        /// requested sizes; a count that is already large enough is left alone.
        /// </summary>
        private void ExpandSheetIfNeeded(ExcelWorksheet sheet, int rows, int cols)
        {
            if (sheet.Cells.Rows < rows)
            {
                var rowsToAdd = rows - sheet.Cells.Rows;
                sheet.InsertRow(0, rowsToAdd);
            }

            if (sheet.Cells.Columns < cols)
            {
                var colsToAdd = cols - sheet.Cells.Columns;
                sheet.InsertColumn(0, colsToAdd);
            }
        }
    }
}
