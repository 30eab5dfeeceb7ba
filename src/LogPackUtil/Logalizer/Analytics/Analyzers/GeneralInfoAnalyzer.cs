/*
 * Builds a plain-text summary of general program information from parsed log records. Records are
 * first narrowed to four log types. For each of a fixed set of text markers, the first matching
 * record's description is appended in a fixed order. A device pack line comes last, taken from a
 * registration record's version, an absence marker, or a fallback message.
 */
using LogPackUtil.Logalizer.Common.Enums;
using LogPackUtil.Logalizer.Common.LogRecords;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LogPackUtil.Logalizer.Analytics.Analyzers
{
    public class GeneralInfoAnalyzer
    {
        /// <summary>
        /// Prefix of the device pack line that ConstructDevicePackInfoString puts in front of the
        /// parsed version.
        /// </summary>
        private const string DevicePackInfoString = "Device Pack установлен, версия:";
        
        /// <summary>
        /// Descriptions are appended back to back, with newlines only where shown, so each record's
        /// own text decides its separation. Every record reached must have a non-null Description,
        /// because Contains is called on it.
        /// </summary>
        public string GetGeneralInfo(IReadOnlyList<LogRecord> records)
        {
            var result = new StringBuilder();
            // Shared fallback for every lookup, so a missing marker appends this record's
            // description instead of dereferencing null.
            var startLogRecord = new ApplicationLogRecord();
            // Materialized once, so each FirstOrDefault below rescans the same filtered list
            // rather than the source.
            var filteredRecords = records.Where(ContainingGeneralInfo()).ToList();
            var tempRecord = filteredRecords.FirstOrDefault(record => record.Description.Contains("Program name:")) ??
                             startLogRecord;
            result.Append(tempRecord.Description);
            tempRecord = filteredRecords.FirstOrDefault(record => record.Description.Contains("ProductType_Version:")) ??
                         startLogRecord;
            result.Append(tempRecord.Description);
            result.Append(Environment.NewLine);
            tempRecord = filteredRecords.FirstOrDefault(record => record.Description.Contains("Real") && record.Description.Contains("key Id"))?? 
                         startLogRecord;
            result.Append(tempRecord.Description);
            tempRecord = filteredRecords.FirstOrDefault(record => record.Description.Contains("Key Id from licence file"))?? 
                         startLogRecord;
            result.Append(tempRecord.Description);
            tempRecord = filteredRecords.FirstOrDefault(record => record.Description.Contains("Licence key Id")) ?? 
                         startLogRecord;
            result.Append(tempRecord.Description);
            result.Append(Environment.NewLine);
            // Records that also contain the used-licences marker are excluded, so this line and
            // the next one never come from the same record.
            tempRecord =
                filteredRecords.FirstOrDefault(
                    record =>
                        record.Description.Contains("Параметры лицензии") &&
                        !record.Description.Contains("Задействованные лицензии")) ?? 
                         startLogRecord;
            result.Append(tempRecord.Description);
            result.Append(Environment.NewLine);
            tempRecord = filteredRecords.FirstOrDefault(record => record.Description.Contains("Задействованные лицензии"))?? 
                         startLogRecord; ;
            result.Append(tempRecord.Description);
            result.Append(Environment.NewLine + Environment.NewLine);
            // The device pack search runs on the filtered records only, so it ignores other log
            // types such as Performance.
            result.Append(GetDevicePackInfo(filteredRecords));
            return result.ToString();
        }

        /// <summary>
        /// Keeps Application, System, IpDevicePack and AppConstruct records, the only types
        /// searched for general info.
        /// </summary>
        private Func<LogRecord, bool> ContainingGeneralInfo()
        {
            return record => record.LogType == LogType.Application || 
                             record.LogType == LogType.System ||    
                             record.LogType == LogType.IpDevicePack || 
                             record.LogType == LogType.AppConstruct;
        }

        /// <summary>
        /// The successful-registration record is checked first, so it wins even when an absence
        /// record is also present.
        /// </summary>
        private string GetDevicePackInfo(IReadOnlyCollection<LogRecord> records)
        {
            LogRecord devicePackInfoRecord =
                records.FirstOrDefault(
                    record => record.Description.Contains("Ip Device Pack registration were successful. Version="));
            if (devicePackInfoRecord != null)
            {
                return ConstructDevicePackInfoString(devicePackInfoRecord.Description);
            }
            
            if (records.Any(record => record.Description.Contains("Не обнаружен ip device pack")))
            {
                return "Device Pack отсутствует";
            }
            
            return "Сведения о Device Pack не обнаружены";
        }

        private string ConstructDevicePackInfoString(string devicePackInfo)
        {
            string deviceVersion = ParseDevicePackVersion(devicePackInfo);
            return $"{DevicePackInfoString} {deviceVersion}";
        }

        /// <summary>
        /// Returns the first run of three digit groups, e.g. "...Version=4.2.1" gives "4.2.1". With
        /// no match, Value is an empty string and the line ends after the prefix.
        /// </summary>
        private string ParseDevicePackVersion(string devicePackInfoString)
        {
            var parseVersionFromDescriptionRegex = new Regex("\\d+.\\d+.\\d+");
            return parseVersionFromDescriptionRegex.Match(devicePackInfoString).Value;
        }
    }
}
