/*
 * Parses a text performance log, with columns separated by whitespace, into PerformanceLogRecord
 * objects. The first line serves as the column header; when it has no letters, ParseHelper guesses
 * a header line from it. CreateHeaders turns the header names into typed PerformanceHeader column
 * readers. ParseMetadata then reads every later non-empty line, walking those readers left to
 * right over a shared position and storing each value under its column title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Parsers.Parsers
{
    public class PerformanceLogParser : ILogParser
    {
        private static readonly char[] Separator = { ' ', '\t' };
        private static readonly char[] NewLineSeparator = { '\n', '\r' };

        public IEnumerable<LogRecord> ParseLog(MemoryStream data)
        {
            var result = new List<LogRecord>();
            var content = ParseHelper.ReadDataToEnd(data);

            if (!content.Any())
            {
                return result;

            }
            // Splitting on both '\r' and '\n' and dropping empty entries means CRLF line ends
            // yield no blank lines.
            var lines = content.Split(NewLineSeparator, StringSplitOptions.RemoveEmptyEntries);

            if (!lines.Any())
            {
                return result;

            }
            string headerFormat = GetHeaderFormat(lines.First());
            List<PerformanceHeader> headers = CreateHeaders(headerFormat);
            // Starts at 1 to skip a real header line, which would otherwise be parsed as data;
            // a guessed header means the first line is data and is parsed too.
            int firstDataLine = lines.First().Any(char.IsLetter) ? 1 : 0;
            for (int i = firstDataLine; i < lines.Length; i++)
            {
                var line = lines[i];
                // Lines that ParseHelper.IsZeroCharString flags are skipped along with empty ones,
                // so they yield no record.
                if (!string.IsNullOrEmpty(line) && !ParseHelper.IsZeroCharString(line))
                {
                    var record = ParseMetadata(line, headers);
                    result.Add(record);
                }
            }
            return result;
        }

        public PerformanceLogRecord ParseMetadata(string data, List<PerformanceHeader> dataFormat)
        {
            var log = new PerformanceLogRecord();
            try
            {
                // Each run of spaces or tabs becomes one space, so the readers see single
                // separators however the columns were padded.
                data = Regex.Replace(data, @"\s+", " ");
                int position = 0;
                // Columns are visited by index from 0, and each reader moves position by ref past
                // the text it used, so values must be read in column order.
                for (int columNum = 0; columNum < dataFormat.Count; columNum++)
                {
                    // The header is looked up by ColumnNum rather than by list index. Headers
                    // built by CreateHeaders have ColumnNum equal to their index, so each lookup
                    // finds one.
                    PerformanceHeader performanceHeader =
                        dataFormat.FirstOrDefault(h => h.ColumnNum == columNum);


                    if (performanceHeader != null)
                    {
                        var fieldValue = performanceHeader.ReadHeaderValue(data, ref position);
                        var fieldName = performanceHeader.Title;
                        log.SetFileldValueByName(fieldName, fieldValue);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure in the loop, including a value that cannot be parsed, is rethrown as
                // a GardalorException whose message quotes the line; the original exception is not
                // attached.
                throw new GardalorException($"Проблема при парсинге лога на строчке: {data}");
            }
            return log;
        }

        /// <summary>
        /// Splits a header line on spaces and tabs and builds one reader per name, numbered by
        /// position. For example, "DateTime CPU,% Thrds" gives a DateTime reader at column 0, a
        /// float reader at 1 and an int reader at 2. An unknown name throws
        /// ArgumentOutOfRangeException, which ParseLog does not catch.
        /// </summary>
        public List<PerformanceHeader> CreateHeaders(string line)
        {
            var headers = new List<PerformanceHeader>();
            var columnNames = line.Split(Separator, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < columnNames.Length; i++)
            {
                PerformanceHeader performanceHeader = CreateHeaderByName(columnNames[i], i);
                headers.Add(performanceHeader);
            }
            return headers;
        }

        /// <summary>
        /// A line with any letter is taken as a real header; a line without letters goes to
        /// ParseHelper.MakeGuessForHeaders to produce header text.
        /// </summary>
        private static string GetHeaderFormat(string line)
        {
            if (line.Any(char.IsLetter))
            {
                return line;
            }
            else
            {
                return ParseHelper.MakeGuessForHeaders(line);
            }
        }

        private PerformanceHeader CreateHeaderByName(string headerName, int column)
        {
            // Names must match exactly, including the ",%" or ",Mb" suffix, and several spellings
            // map to the same value type.
            switch (headerName)
            {
                case "Date/Time":
                case "DateTime":
                    return CreateDateTimePerfomanceHeader(headerName, column);
                case "CPU,%":
                case "Proc,%":
                case "Total,%":
                case "Total_CPU,%":
                case "Ntw,%":
                    return CreateFloatPerfomanceHeader(headerName, column);
                case "Prv,Mb":
                case "Total_RAM,Mb":
                case "Vrt,Mb":
                case "WrkSet,Mb":
                case "Wrk,Mb":
                case "PSMem,Mb":
                case "PMem,Mb":
                case "NPSMem,Mb":
                case "GC,Mb":
                case "Thrds":
                case "Threads":
                    return CreateIntPerfomanceHeader(headerName, column);
                default:
                    throw new ArgumentOutOfRangeException(nameof(headerName), headerName, @"Неизвестный хедер");
            }
        }

        private static PerformanceHeader CreateIntPerfomanceHeader(string headerName, int column)
        {
            return new PerformanceHeader<int>(
                column,
                headerName,
                ParseHelper.FindNumberLength,
                ParseHelper.ParseInt);
        }
        
        private static PerformanceHeader CreateFloatPerfomanceHeader(string headerName, int column)
        {
            return new PerformanceHeader<float>(
                column,
                headerName,
                ParseHelper.FindNumberLength,
                ParseHelper.ParseFloat);
        }

        private static PerformanceHeader CreateDateTimePerfomanceHeader(string headerName, int column)
        {
            return new PerformanceHeader<DateTime>(
                column,
                headerName,
                ParseHelper.FindDateTimeLength,
                ParseHelper.ParseDateTimeForPerformance);
        }
    }
}
