/*
 * Exports the car catalog held in the client cache to a CSV file in two steps.
 * ShowCsvSaveFileDialogSynchronously asks for a target path and stores it in a field. ExportAsync
 * then reads records and groups from the cache, builds the text with ExportCsv and writes it.
 * ExportAsync returns false without writing unless a path was confirmed first, and Msg carries a
 * localized status text back to the caller after either step.
 */
using Microsoft.Win32;
using PlateRecognition.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PlateRecognition.Client.Common;
using LocalizationStrings = Localization.Strings;

namespace PlateRecognition.Client.ImportExport
{
    internal class CarDatabaseExporter
    {
        /// <summary>
        /// Set only when the dialog is confirmed, so a later cancelled dialog keeps the path from
        /// an earlier confirmed one.
        /// </summary>
        private string _fullPathFileName;

        /// <summary>
        /// Assigned only by the catch blocks and by a successful export, so a cancelled dialog
        /// leaves the previous text in place.
        /// </summary>
        public string Msg;

        private readonly PlateDatabaseClientCache _carClientCache;

        public CarDatabaseExporter(PlateDatabaseClientCache carClientCache)
        {
            _carClientCache = carClientCache;
        }

        public bool ShowCsvSaveFileDialogSynchronously()
        {
            try
            {
                var now = DateTime.UtcNow;
                // The format has no colons or slashes, so the stamp can go into a Windows file
                // name; it is taken in UTC, not local time.
                var dateTime = now.ToString("dd-MM-yy_HH-mm-ss");
                var fileName = LocalizationStrings.AutoVPRSPlugin.CarCatalog.ExportFilePrefix + dateTime;
                var saveFileDialog = new SaveFileDialog
                {
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    FileName = fileName,
                    Title = LocalizationStrings.AutoVPRSPlugin.CarCatalog.Export,
                    Filter = "Csv Files (*.csv)|*.csv"
                };

                // ShowDialog returns a nullable bool; only true counts as confirmation, while
                // false or null fall through to return false.
                if (saveFileDialog.ShowDialog() == true)
                {
                    _fullPathFileName = saveFileDialog.FileName;
                    return true;
                }
            }
            catch (IOException ex)
            {
                Msg = LocalizationStrings.AutoVPRSPlugin.CarCatalog.ExportFileAccessErrorMsg;
                PlateRecognitionCommon.Logger.LogException(ex, Msg);
            }
            catch (Exception ex)
            {
                Msg = LocalizationStrings.AutoVPRSPlugin.CarCatalog.ExportErrorMsg;
                PlateRecognitionCommon.Logger.LogException(ex, Msg);
            }

            return false;
        }

        public async Task<bool> ExportAsync()
        {
            try
            {
                if (string.IsNullOrEmpty(_fullPathFileName))
                {
                    return false;
                }

                var carCatalogRecords = await _carClientCache.GetRecordsAsync();
                var carCatalogGroups = await _carClientCache.GetGroupsAsync();
                // Overwrites any existing file; with Encoding.UTF8 the file starts with a UTF-8
                // byte order mark.
                File.WriteAllText(_fullPathFileName, ExportCsv(carCatalogRecords, carCatalogGroups), Encoding.UTF8);
                // The count in the message covers records only; group rows are written but not
                // counted.
                Msg = string.Format(LocalizationStrings.AutoVPRSPlugin.CarCatalog.ExportSuccess, carCatalogRecords.Count);
                return true;
            }
            catch (IOException ex)
            {
                Msg = LocalizationStrings.AutoVPRSPlugin.CarCatalog.ExportFileAccessErrorMsg;
                PlateRecognitionCommon.Logger.LogException(ex, Msg);
            }
            catch (Exception ex)
            {
                Msg = LocalizationStrings.AutoVPRSPlugin.CarCatalog.ExportErrorMsg;
                PlateRecognitionCommon.Logger.LogException(ex, "");
            }

            return false;
        }

        /// <summary>
        /// Writes every group as its own row first, then one row per record, each row ending with a
        /// line break and fields split by semicolons. Group rows leave the first 11 columns empty
        /// and put the group name in column 12, where record rows hold their list of group names.
        /// </summary>
        private static string ExportCsv(List<CarRecord> carCatalogRecords, List<CarGroup> carCatalogGroups)
        {
            var sb = new StringBuilder();

            foreach (var carCatalogGroup in carCatalogGroups)
            {
                var groupLine =
                    @";;;;;;;;;;;" +
                    $"{carCatalogGroup.Name};{carCatalogGroup.Color};{Convert.ToInt32(carCatalogGroup.Intercept)};{Convert.ToInt32(carCatalogGroup.OpenBarrier)}";
                sb.AppendLine(groupLine);
            }

            foreach (var car in carCatalogRecords)
            {
                // Joins group names with commas, e.g. groups A and B give "A,B"; a record with no
                // groups gets an empty field.
                var groups = car.Groups.Aggregate(string.Empty,
                        (current, carCatalogGroup) => current + carCatalogGroup.Name + ",")
                    .TrimEnd(',');

                // Strips all whitespace and upper-cases with invariant rules, e.g. "ab 12 c"
                // becomes "AB12C".
                var licencePlate = new string(car.LicensePlateNumber
                    .Where(c => !char.IsWhiteSpace(c))
                    .Select(char.ToUpperInvariant)
                    .ToArray());
                var empty = string.Empty;
                // Columns 2, 6, 7 and 8 are written empty, and four empty fields follow the group
                // list.
                var line = $"{licencePlate};{empty};{car.CarOwnerSecondName};{car.CarOwnerFirstName};{car.CarOwnerThirdName};{empty};{empty};{empty};{car.AdditionalInfo};{car.CarModel};{car.CarColor};{groups};;;;";

                sb.AppendLine(line);
            }

            return sb.ToString();
        }
    }
}
