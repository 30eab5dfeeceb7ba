/*
 * Parses text logs made of bracketed metadata lines, each followed by optional free-text lines,
 * into records of type T. ParseLog reads the whole stream as text and finds each line that starts
 * with [ and ends with ]. TryParseMetadata fills a new T from that line, and TryParseDescription
 * gathers the following non-bracketed lines as the record's Description. Lines before the first
 * record, and lines after a metadata line that fails to parse, are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using LogPackUtil.Logalizer.Common.LogRecords;

namespace LogPackUtil.Logalizer.Parsers.Parsers
{
    public partial class CommonParser<T>
        : ILogParser
        where T : LogRecord, new()
    {
        static readonly char[] Separator = { '\n', '\r' };
        static readonly char[] SpaceSeparator = { ' ' };

        /// <summary>
        /// Метод парсит файл System Log в формате: <br/> <br/>
        /// [2015-07-31 09:47:58;Info;SysLoggerVersion=1.0] <br/>
        /// [2015-07-31 09:47:58;Info;Find %26%20Replace]
        /// <br/> Это один лог, описывающий сопровождение работы программы
        /// <br/> a=b
        /// <br/> Это два лога, описывающих параметры пакетов
        /// </summary>
        public IEnumerable<LogRecord> ParseLog(MemoryStream data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException(nameof(data));
            }

            var content = ParseHelper.ReadDataToEnd(data);

            var resultList = new List<LogRecord>();
            if (string.IsNullOrEmpty(content))
            {
                return resultList;
            }

            // Splitting on both \n and \r with empty entries removed drops the empty pieces that
            // CRLF endings would leave, so blank lines never reach the loop.
            var lines = content.Split(Separator, System.StringSplitOptions.RemoveEmptyEntries);
            if (!lines.Any())
            {
                return resultList;
            }

            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];

                if (string.IsNullOrEmpty(line) || ParseHelper.IsZeroCharString(line))
                {
                    continue;
                }

                if (!ParseHelper.IsMetadataString(line))
                {
                    continue;
                }

                var record = new T();
                // A metadata line that fails to parse is skipped; the loop then visits its
                // description lines but skips them as non-metadata.
                if (!TryParseMetadata(line, ref record))
                {
                    continue;
                }

                var description = i + 1;
                if (TryParseDescription(ref description, lines, out string descriptions))
                {
                    record.Description = descriptions;
                }
                // Jumps past the consumed description so that the loop's i++ lands on the next
                // metadata line. For lines [M1, a, b, M2] at i = 0, description ends at 3, i
                // becomes 2 and the next pass reads M2.
                if (description > i + 1)
                {
                    i = description - 1;
                }
                resultList.Add(record);
            }
            return resultList;
        }

        static bool TryParseDescription(ref int offset, string[] data, out string descriptions)
        {
            var sb = new StringBuilder();
            for (var i = offset; i < data.Length; i++)
            {
                var descriptionLine = data[i];
                if (ParseHelper.IsMetadataString(descriptionLine))
                {
                    //закончилось описание, запишем смещение
                    break;
                }
                // offset counts every consumed line, NUL-only ones included, and stops at the next
                // metadata line or at the end.
                offset++;
                if (string.IsNullOrEmpty(descriptionLine) || ParseHelper.IsZeroCharString(descriptionLine))
                {
                    continue;
                }
                // AppendLine ends each line with Environment.NewLine, so the description keeps a
                // trailing newline.
                sb.AppendLine(descriptionLine);
            }
            descriptions = sb.ToString();
            return !string.IsNullOrEmpty(descriptions);
        }
    }
}
