/*
 * Describes one column of a performance log: its number, its title and two delegates that measure
 * and parse the value at an offset. The non-generic base lets columns with different value types
 * sit in one collection and be read as object.
 */
using System;

namespace LogPackUtil.Logalizer.Parsers
{
    public abstract class PerformanceHeader
    {
        public abstract object ReadHeaderValue(string metadata, ref int offset);

        public int ColumnNum { get; protected set; }

        public string Title { get; protected set; }
    }

    public class PerformanceHeader<T>
        : PerformanceHeader
    {
        // returns value length from specified position
        public Func<string, int, int> FindValueLength { get; }

        // returns value of header
        public Func<string, int, int, T> ParseValue { get; }

        public PerformanceHeader(int columnNum, string title, Func<string, int, int> findValueLength, Func<string, int, int, T> parseValue)
        {
            ColumnNum = columnNum;
            Title = title;
            FindValueLength = findValueLength;
            ParseValue = parseValue;
        }

        public override object ReadHeaderValue(string metadata, ref int offset)
        {
            var length = FindValueLength.Invoke(metadata, offset);
            var result = ParseValue.Invoke(metadata, offset, length);
            // Advances by the measured length: FindNumberLength on "12,5 34" gives 5, ParseFloat
            // reads 12.5, and offset is left at "34".
            offset += length;
            return result;
        }
    }
}
