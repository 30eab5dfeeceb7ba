namespace LogPackUtil.Logalizer.Parsers.Parsers
{
    public partial class CommonParser<T>
    {
        private const string MetadataDateTimePattern = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// A record's bracketed line, [time;thread;text] (the form ParseLog's comment shows): the time as
        /// yyyy-MM-dd HH:mm:ss, the second field the record's thread, the rest its description until the lines after it
        /// give one. False when the time does not read.
        /// </summary>
        static bool TryParseMetadata(string line, ref T record)
        {
            var fields = line.Trim().TrimStart('[').TrimEnd(']').Split(new[] { ';' }, 3);
            if (fields.Length < 2 || !record.TrySetDateTime(fields[0], MetadataDateTimePattern))
            {
                return false;
            }

            record.RecordThread = fields[1];
            record.Description = fields.Length > 2 ? fields[2] : string.Empty;
            return true;
        }
    }
}
