/*
 * Holds static helpers shared by the log parsers and AnalyzeRoutine. They measure and parse
 * whitespace-separated fields at an offset in a line, guess performance-log headers, classify
 * lines and read streams and files. They also select log folders whose names encode a timestamp as
 * yyyy-MM-dd#HH_mm_ss. The Find*Length methods return lengths that include one trailing delimiter,
 * so a caller can add the length to its offset and land on the next field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Util;
using LogPackUtil.Logalizer.Common;

namespace LogPackUtil.Logalizer.Parsers
{
    public static class ParseHelper
    {
        private static readonly char[] SpaceAndTabSeparator = {' ', '\t'};

        /// <summary>
        /// Measures the date-time field at offset as its first two tokens plus one delimiter, or as
        /// three tokens plus two delimiters when the third token is two characters containing a
        /// letter. For example, "29.09.2016 13:01:47.1 12,5" gives 10 + 10 + 1 = 21. Each delimiter
        /// counts as one character, and fewer than three tokens throws ArgumentException.
        /// </summary>
        public static int FindDateTimeLength(string str, int offset)
        {
            str = str.Substring(offset);
            var values = str.Split(SpaceAndTabSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length < 3)
            {
                throw new ArgumentException();
            }

            if ((values[2].Length == 2) && values[2].Any(char.IsLetter))  // If it's time UTCoffset, not MS (String.length == 2)
            {
                return values[0].Length + values[1].Length + values[2].Length + 2; //2 delimiters
            }

            return values[0].Length + values[1].Length + 1; //1 delimiters
        }

        /// <summary>
        /// Returns the length of the first token plus one for the delimiter after it, so "105 1653"
        /// gives 4; a remainder with no tokens throws ArgumentException.
        /// </summary>
        public static int FindNumberLength(string str, int offset)
        {
            str = str.Substring(offset);
            var values = str.Split(SpaceAndTabSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (values.Length < 1)
            {
                throw new ArgumentException();
            }

            return values[0].Length + 1;
        }

        /// <summary>
        /// Tries ru-RU, then invariant, then en-US, so text that several cultures accept gets the
        /// ru-RU reading: "01.02.2016" becomes 1 February. Text that no culture accepts throws
        /// GardalorException.
        /// </summary>
        public static DateTime ParseDateTimeForPerformance(string str, int offset, int length)
        {
            str = str.Substring(offset, length);
            DateTime result;
            // Test for invariant, Russian and English formats
            if (DateTime.TryParse(str, CultureInfo.GetCultureInfo("ru-RU"), DateTimeStyles.None, out result))
            {
                return result;
            }
            if (DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }
            if (DateTime.TryParse(str, CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out result))
            {
                return result;
            }

            throw new GardalorException(Localization.Strings.LogPackUtil.Exceptions.TryParseDateTimeError);
        }

        /// <summary>
        /// Matches the pattern exactly, first with invariant and then with en-US culture; on
        /// failure TryParseExact leaves dateTime as DateTime.MinValue.
        /// </summary>
        public static bool TryParseDateTime(string str, string pattern, out DateTime dateTime)
        {
            if (DateTime.TryParseExact(str, pattern, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
            {
                return true;
            }

            if (DateTime.TryParseExact(str, pattern, new CultureInfo("en-US"), DateTimeStyles.None, out dateTime))
            {
                return true;
            }

            return false;
        }

        public static float ParseFloat(string str, int offset, int length)
        {
            str = str.Substring(offset, length);
            str = str.Trim(SpaceAndTabSeparator);
            // Commas become decimal points before the invariant parse, so " 12,5 " becomes "12.5"
            // and yields 12.5f.
            str = str.Replace(",", ".");
            var result = 0f;
            const NumberStyles style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                                       NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                                       NumberStyles.AllowThousands | NumberStyles.AllowExponent;

            // On failure the text is logged and 0 is returned, because TryParse sets result to 0.
            if (!float.TryParse(str, style, CultureInfo.InvariantCulture, out result))
            {
                ("ParseFloat:" + str).LogHandled();
            }
            return result;
        }

        public static int ParseInt(string str, int offset, int length)
        {
            str = str.Substring(offset, length);
            int result;
            // The return value is ignored, so text that is not an integer yields 0;
            // NumberStyles.Integer accepts surrounding whitespace and a leading sign.
            int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
            return result;
        }

        /// <summary>
        /// Build metadata string like headers for old logs. 
        /// E.g for line 29.09.2016 13:01:47.1+300,82,34,105,1653,58,29 make metadata string like "Date/Time    CPU,% Ntw,%    Prv,Mb    Vrt,Mb    WrkSet,Mb   GC,Mb    Thrds"
        /// </summary>
        public static string MakeGuessForHeaders(string line)
        {
            // The guess rests only on the number of space- or tab-separated tokens, in which the
            // date and the time count separately; any count other than 7, 9 or 14 throws
            // GardalorException.
            var values = line.Split(SpaceAndTabSeparator, StringSplitOptions.RemoveEmptyEntries);
            switch (values.Length)
            {
                case 7: //E.g. logs exported before 05.2016
                    return "DateTime\tTotal,%\tProc,%\tPrv,Mb\tGC,Mb\tThreads";
                case 9: // if 9 I'm not sure I know, which columns is absent!
                    // With 9 tokens, a third token that starts with a letter selects the
                    // seven-column header instead of the eight-column one.
                    if (char.IsLetter(values[2][0])) //eg "29.09.2016 13:01:47.1 + 300"
                    {
                        return "Date/Time\tCPU,%\tNtw,%\tPrv,Mb\tVrt,Mb\tGC,Mb Thrds";
                    }
                    return "Date/Time\tCPU,%\tNtw,%\tPrv,Mb\tVrt,Mb\tWrkSet,Mb\tGC,Mb\tThrds";
                case 14:
                    return
                        "Date/Time\tTotal_CPU,%\tTotal_RAM,Mb\tNtw,%\tPrv,Mb\tWrk,Mb\tVrt,Mb\tPSMem,Mb\tPMem,Mb\tNPSMem,Mb\tGC,Mb\tThrds\tCPU,%";
                default:
                    throw new GardalorException(Localization.Strings.LogPackUtil.Exceptions.UnknownPerformanceHeaders);
            }
        }

        public static bool IsZeroCharString(string str)
        {
            // True for an empty string or one made only of NUL characters; null throws because
            // Replace is called on it.
            return string.IsNullOrEmpty(str.Replace("\0", ""));
        }

        public static string CutStringStartWith(string str, string pattern)
        {
            // Returns everything after the first ordinal match, so "key=value" with "=" gives
            // "value".
            var index = str.IndexOf(pattern, StringComparison.Ordinal);
            return str.Substring(index + pattern.Length, str.Length - index - pattern.Length);
        }

        public static bool IsMetadataString(string str)
        {
            return str.StartsWith("[") && str.EndsWith("]");
        }

        public static string ReadDataToEnd(MemoryStream data)
        {
            // Reads from the stream's current position with StreamReader's default UTF-8
            // detection, and disposing the reader also disposes the stream.
            using (var streamReader = new StreamReader(data))
            {
                return streamReader.ReadToEnd();
            }
        }
        
        public static List<string> GetLogFilesFromFolders(IEnumerable<string> folders)
        {
            var logs = new List<string>();

            foreach (var folder in folders)
            {
                // Only top-level files are listed; subfolders are not searched.
                logs.AddRange(Directory.GetFiles(folder).ToList());
            }

            return logs;
        }
        
        public static ICollection<string> GetFoldersInInterval(ICollection<string> folders, DateTime startDateTime, DateTime endDateTime)
        {
            // Names must look exactly like 2016-09-29#13_01_47. The regex checks only the shape,
            // so a name such as 2016-13-01#00_00_00 passes it and then makes ParseExact throw
            // FormatException.
            var regex = new Regex(@"^\d{4}(\-\d{2}){2}\#(\d{2}_){2}(\d{2})$");

            var resultingFolders = new Collection<string>();
            foreach (var folderPath in folders)
            {
                var folderName = Path.GetFileName(folderPath);

                if (regex.IsMatch(folderName))
                {
                    var folderDate = DateTime.ParseExact(folderName, "yyyy-MM-dd#HH_mm_ss", null);

                    // Both bounds are inclusive, and the folders keep their input order.
                    if (folderDate >= startDateTime && folderDate <= endDateTime)
                    {
                        resultingFolders.Add(folderPath);
                    }
                }
            }

            return resultingFolders;
        }

        public static List<string> GetFilesFromFolder(string folder)
        {
            return Directory.GetFiles(folder).ToList();
        }

        public static MemoryStream ReadLogToBytes(string logPath)
        {
            using (FileStream fileStream = new FileStream(logPath, FileMode.Open))
            {
                // Loads the whole file into memory with one Read call, and the MemoryStream wraps
                // the array as writable with its buffer exposed.
                byte[] data = new byte[fileStream.Length];
                fileStream.Read(data, 0, (int)fileStream.Length);
                return new MemoryStream(data, 0, data.Length, true, true);
            }
        }

        public static DateTime GetLastRecordDateTime(ICollection<string> folders)
        {
            try
            {
                // Parses the last folder's name; a name in another format falls back to
                // DateTime.UtcNow, while an empty collection throws from Last.
                return DateTime.ParseExact(Path.GetFileName(folders.Last()), "yyyy-MM-dd#HH_mm_ss", null);
            }
            catch (FormatException)
            {
                return DateTime.UtcNow;
            }
        }

        public static DateTime GetFirstRecordDateTime(ICollection<string> folders)
        {
            try
            {
                return DateTime.ParseExact(Path.GetFileName(folders.First()), "yyyy-MM-dd#HH_mm_ss", null);
            }
            catch (FormatException)
            {
                // Falls back to three days before local now, unlike GetLastRecordDateTime, which
                // falls back to UtcNow.
                return DateTime.Now - TimeSpan.FromDays(3); //3 days by default
            }
        }
    }
}
