/*
 * Writes every car catalog record from the client cache to a semicolon-separated CSV file that the
 * user picks. ShowCsvSaveFileDialogSynchronously must run first to store the path, and ExportAsync
 * returns false without writing while no path is stored. Both methods catch their own exceptions,
 * log them and put the text to show the user in Msg. ExportCsv turns each record into one line of
 * twelve fields, in the column order that CarDatabaseImporter reads back.
 */
using System;
using System.IO;
using Strings = Localization.Strings;
using PlateRecognition.Common;
using PlateRecognition.Client.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace PlateRecognition.Client.ImportExport
{
    class CarDatabaseExporter
    {
        /// <summary>
        /// Outcome text for the user, set by a successful export and by each caught error; a
        /// cancelled dialog leaves it unchanged.
        /// </summary>
        public string Msg;
        private readonly PlateDatabaseClientCache _carClientCache;
        /// <summary>
        /// Path from the save dialog; stays null until a dialog is confirmed, and a later cancelled
        /// dialog keeps the earlier path.
        /// </summary>
        private string _fullPathFileName;


        public CarDatabaseExporter(PlateDatabaseClientCache carClientCache)
        {
            _carClientCache = carClientCache;
        }

        public bool ShowCsvSaveFileDialogSynchronously()
        {
            try
            {
                // UTC timestamp formatted as day-month-two-digit-year, an underscore, then
                // hours-minutes-seconds, joined with dashes because a colon is not allowed in a
                // Windows file name.
                string currentDateTimeString = DateTime.UtcNow.ToString("dd-MM-yy_HH-mm-ss");
                string fileName = Strings.AutoVPRSPlugin.CarCatalog.ExportFilePrefix + currentDateTimeString;
                SaveFileDialog saveFileDialog1 = new SaveFileDialog
                {
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    FileName = fileName, 
                    Title = Strings.AutoVPRSPlugin.CarCatalog.Export,
                    Filter = "Csv Files (*.csv)|*.csv"
                };

                bool? result = saveFileDialog1.ShowDialog();
                // A null result or false both count as a cancel, so the stored path is left as it
                // was.
                if (!result.HasValue || !((bool)result))
                {
                    return false;
                }

                _fullPathFileName = saveFileDialog1.FileName;
                return true;
            }
            catch (IOException exception)
            {
                Msg = Strings.AutoVPRSPlugin.CarCatalog.ExportFileAccessErrorMsg;
                PlateRecognitionCommon.Logger.LogException(exception, Msg);
                return false;
            }
            catch (Exception exception)
            {
                Msg = Strings.AutoVPRSPlugin.CarCatalog.ExportErrorMsg;
                PlateRecognitionCommon.Logger.LogException(exception, Msg);
                return false;
            }
        }

        public async Task<bool> ExportAsync()
        {
            try
            {
                if (string.IsNullOrEmpty(_fullPathFileName))
                {
                    return false;
                }

                // The whole record list is fetched first, then the file is replaced in one write;
                // Encoding.UTF8 makes the file start with a UTF-8 byte order mark.
                var carCatalogRecords = await _carClientCache.GetRecordsAsync();
                File.WriteAllText(_fullPathFileName, ExportCsv(carCatalogRecords), Encoding.UTF8);
                // The count in the message is the number of records written, one line per record.
                Msg = string.Format(Strings.AutoVPRSPlugin.CarCatalog.ExportSuccess, carCatalogRecords.Count);
                return true;
            }
            catch (IOException exception)
            {
                Msg = Strings.AutoVPRSPlugin.CarCatalog.ExportFileAccessErrorMsg;
                PlateRecognitionCommon.Logger.LogException(exception, Msg);
                return false;
            }
            catch (Exception exception)
            {
                Msg = Strings.AutoVPRSPlugin.CarCatalog.ExportErrorMsg;
                PlateRecognitionCommon.Logger.LogException(exception, "");
                return false;
            }
        }


        /// <summary>
        /// Builds the file text in memory, with one line per record and the fields in a fixed
        /// column order.
        /// </summary>
        private static string ExportCsv(System.Collections.Generic.List<CarRecord> carCatalogRecords)
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (CarRecord itemCarCatalogRecord in carCatalogRecords)
            {
                // Group names are joined with commas and the trailing comma is trimmed, so groups
                // "A" and "B" give "A,B,", then "A,B"; a record with no groups gives an empty
                // field.
                string carCatalogGroupsString = itemCarCatalogRecord.Groups.Aggregate(string.Empty,
                    (current, carCatalogGroup) => current + (carCatalogGroup.Name + ",")).TrimEnd(new char[] { ',' });

                // Whitespace is removed and letters are upper-cased, so "ab 12 c" is written as
                // "AB12C".
                string licensePlateNumberString =
                    new string(itemCarCatalogRecord.LicensePlateNumber.Where(c => !char.IsWhiteSpace(c)).Select(char.ToUpperInvariant).ToArray());

                string anyData = String.Empty;

                // Every field is followed by ';', so a line holds twelve fields plus a trailing
                // separator. Columns 1, 5, 6 and 7 are written empty; the importer appends columns
                // 5 to 7 to the comment.
                string itemCatalogRecordString = string.Format("{0};", licensePlateNumberString) +
                                                 string.Format("{0};", anyData) +
                                                 string.Format("{0};", itemCarCatalogRecord.CarOwnerSecondName) +
                                                 string.Format("{0};", itemCarCatalogRecord.CarOwnerFirstName) +
                                                 string.Format("{0};", itemCarCatalogRecord.CarOwnerThirdName) +
                                                 string.Format("{0};", anyData) +
                                                 string.Format("{0};", anyData) +
                                                 string.Format("{0};", anyData) +
                                                 string.Format("{0};", itemCarCatalogRecord.AdditionalInfo) +
                                                 string.Format("{0};", itemCarCatalogRecord.CarModel) +
                                                 string.Format("{0};", itemCarCatalogRecord.CarColor) +
                                                 string.Format("{0};", carCatalogGroupsString);

                stringBuilder.AppendLine(itemCatalogRecordString);
            }

            return stringBuilder.ToString();
        }
    }
}
