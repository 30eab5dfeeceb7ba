/*
 * Reads a semicolon-separated CSV file that the user picks and merges its rows into the client
 * cache's car catalog. ShowCsvFileImportDialogSynchronously must run first to store the path.
 * ImportAsync then loads the current records and groups and parses the file into records plus
 * groups not yet known. It adds those groups to the cache, updates each existing record whose
 * plate matches a row, and adds the other rows as new records. Msg holds the outcome text for the
 * user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Strings = Localization.Strings;
using PlateRecognition.Common;
using Microsoft.Win32;
using PlateRecognition.Client.Common;

namespace PlateRecognition.Client.ImportExport
{
    class CarDatabaseImporter
    {
        public string Msg;

        private readonly PlateDatabaseClientCache _carClientCache;
        /// <summary>
        /// Path from the open dialog; null until a dialog is confirmed.
        /// </summary>
        private string _fullPathFileName;


        public CarDatabaseImporter(PlateDatabaseClientCache carClientCache)
        {
            _carClientCache = carClientCache;
        }

        public bool ShowCsvFileImportDialogSynchronously()
        {
            try
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog
                {
                    CheckPathExists = true,
                    Title = Strings.AutoVPRSPlugin.Catalog.ImportFile,
                    Filter = "Csv Files (*.csv)|*.csv"
                };

                bool? result = openFileDialog1.ShowDialog();
                if (!result.HasValue || !((bool) result))
                {
                    return false;
                }

                _fullPathFileName = openFileDialog1.FileName;
                return true;
            }
            catch (IOException exception)
            {
                Msg = Strings.AutoVPRSPlugin.CarCatalog.ImportFileAccessErrore;
                PlateRecognitionCommon.Logger.LogException(exception, Msg);
                return false;
            }
            catch (Exception exception)
            {
                Msg = Strings.AutoVPRSPlugin.CarCatalog.ImportErrorMsg;
                PlateRecognitionCommon.Logger.LogException(exception, "");
                return false;
            }
        }

        public async Task<bool> ImportAsync()
        {
            // Records and groups are fetched before the try block, so a failure here reaches the
            // caller instead of being logged and turned into false.
            var carCatalogRecords = await _carClientCache.GetRecordsAsync();
            var allCarCatalogGroups = await _carClientCache.GetGroupsAsync();
            try
            {
                // Without a chosen file, the FileStream inside the parser throws, and the catch
                // below reports it as a file access error.
                var parsedData = ReadRecordsFromCsvFile(allCarCatalogGroups);
                var recordsFromCsvFile = parsedData.Records;
                var newCarGroups = parsedData.Groups;

                // New groups reach the cache before any record that refers to them is added or
                // updated.
                foreach (var itemGroup in newCarGroups)
                {
                    await _carClientCache.AddGroupAsync(itemGroup);
                }

                foreach (var itemCvsRecord in recordsFromCsvFile)
                {
                    // Rows are matched against the list fetched at the start, taking the first
                    // record whose Like accepts the plate. Records added during this loop are not
                    // in that list, so a later row with the same plate is added as another record
                    // rather than merged.
                    var foundRecord = carCatalogRecords.FirstOrDefault(rec => rec.Like(itemCvsRecord.LicensePlateNumber));
                    if (foundRecord != null)
                    {
                        // Every field is overwritten with the row's values, including the external
                        // ids, which the parser always sets empty; an empty CSV column clears the
                        // stored value.
                        foundRecord.ExternalId = itemCvsRecord.ExternalId;
                        foundRecord.ExternalSysId = itemCvsRecord.ExternalSysId;
                        foundRecord.ExternalOwnerId = itemCvsRecord.ExternalOwnerId;

                        foundRecord.CarColor = itemCvsRecord.CarColor;
                        foundRecord.CarOwnerSecondName = itemCvsRecord.CarOwnerSecondName;
                        foundRecord.CarOwnerThirdName = itemCvsRecord.CarOwnerThirdName;
                        foundRecord.CarModel = itemCvsRecord.CarModel;
                        foundRecord.CarOwnerFirstName = itemCvsRecord.CarOwnerFirstName;
                        foundRecord.Groups = itemCvsRecord.Groups;
                        foundRecord.AdditionalInfo = itemCvsRecord.AdditionalInfo;
                        await _carClientCache.UpdateRecordAsync(foundRecord);
                        continue;
                    }

                    await _carClientCache.AddRecordAsync(itemCvsRecord);
                }

                // The count is the number of parsed rows, updated and added together; if a short
                // line cleared the lists, it is zero and the method still returns true.
                Msg = string.Format(Strings.AutoVPRSPlugin.CarCatalog.ImportSuccess, recordsFromCsvFile.Count);
                return true;
            }
            catch (Exception exception)
            {
                // Every failure, whether from parsing or from a cache call, is reported with the
                // file access message.
                Msg = Strings.AutoVPRSPlugin.CarCatalog.ImportFileAccessErrore;
                PlateRecognitionCommon.Logger.LogException(exception, Msg);
                return false;
            }
        }

        /// <summary>
        /// Treats each line as data, with no header skipped, and reads the first twelve ';' fields;
        /// any extra fields are ignored.
        /// </summary>
        private RecordsGroupsSnapshot ReadRecordsFromCsvFile(List<CarGroup> allCarCatalogGroups)
        {
            var fullPathFileName = _fullPathFileName;
            var carCatalogRecords = new List<CarRecord>(); 
            var carNewGroups = new List<CarGroup>();
            // ToList copies the groups, so new groups added below do not change the caller's list.
            // Later lines can still find groups that earlier lines created: two lines naming an
            // unknown "VIP" create it once.
            allCarCatalogGroups = allCarCatalogGroups.ToList();
            using (var sreader = new StreamReader(new FileStream(fullPathFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string lineString = sreader.ReadLine();
                while (lineString != null)
                {
                    var lineArray = lineString.Split(new []{';'});
                    // A single line with fewer than 12 fields discards every record and new group
                    // read so far and stops, so a malformed file imports no records.
                    if (lineArray.Length < 12)
                    {
                        carCatalogRecords.Clear();
                        carNewGroups.Clear();
                        break;
                    }

                    string licensePlateNumberString = lineArray[0];
                    // Column 1 is read but not used; columns 5 to 7 are only appended to the
                    // comment text.
                    string anyDataIndex = lineArray[1];
                    string carOwnerSecondName = lineArray[2];
                    string carOwnerFirstName = lineArray[3];
                    string carOwnerThirdName = lineArray[4];
                    string nodData1 = lineArray[5];
                    string nodData2 = lineArray[6];
                    string nodData3 = lineArray[7];
                    string additionalInfo = lineArray[8];
                    string carModel = lineArray[9];
                    string carColor = lineArray[10];
                    string carGroupNamesString = lineArray[11];

                    // Names are split on ',' and not trimmed; empty names, such as those from an
                    // empty column, create no group and match none.
                    var carGroupNames = carGroupNamesString.Split(new []{','});
                    var allNewGroupsAdded = carGroupNames
                        .Where(grName => !(allCarCatalogGroups.Exists(c => c.Like(grName))))
                        .Where(a => !String.IsNullOrEmpty(a))
                        .Select(grName => new CarGroup(Guid.NewGuid(), grName, -1)).ToList();
                    carNewGroups.AddRange(allNewGroupsAdded);
                    allCarCatalogGroups.AddRange(allNewGroupsAdded);
                    // Groups are then picked with the same Like match used above.
                    var carGroups =
                        allCarCatalogGroups.Where(carCatalogGroup => carGroupNames.Any(n => !String.IsNullOrEmpty(n) && carCatalogGroup.Like(n))).ToList();

                    // For example, info "note" with columns "a", "" and "b" gives "note, a, b".
                    // With empty info and column 5 set to "a", the text is ", a", which becomes
                    // "a" below.
                    string carCommentString = additionalInfo + GetAdditinalString(nodData1) + GetAdditinalString(nodData2) +
                                              GetAdditinalString(nodData3);
                    if (carCommentString.StartsWith(", "))
                    {
                        carCommentString = carCommentString.Remove(0, 2);
                    }

                    // Only the case changes here; whitespace is kept, unlike the exporter, which
                    // strips it.
                    licensePlateNumberString = licensePlateNumberString.ToUpperInvariant();
                    var itemCarCatalogRecord = new CarRecord
                    {
                        ExternalId = string.Empty,
                        ExternalSysId = string.Empty,
                        ExternalOwnerId = string.Empty,
                        LicensePlateNumber = licensePlateNumberString.ToUpperInvariant(),
                        CarModel = carModel,
                        CarColor = carColor,
                        CarOwnerSecondName = carOwnerSecondName,
                        CarOwnerFirstName = carOwnerFirstName,
                        CarOwnerThirdName = carOwnerThirdName,
                        AdditionalInfo = carCommentString,
                        Groups = carGroups
                    };

                    carCatalogRecords.Add(itemCarCatalogRecord);
                    lineString = sreader.ReadLine();
                }
            }

            // New groups come first in the snapshot so the caller can add them before the records.
            return new RecordsGroupsSnapshot(carNewGroups, carCatalogRecords);
        }

        /// <summary>
        /// Returns "" for null or empty input, otherwise the text with ", " in front.
        /// </summary>
        private string GetAdditinalString(string s)
        {
            return string.IsNullOrEmpty(s) ? string.Empty : (", " + s);
        }
    }
}
