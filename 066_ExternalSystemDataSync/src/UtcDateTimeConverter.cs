/*
 * Makes Json.NET write dates with millisecond precision and a literal trailing Z.
 */
using Newtonsoft.Json.Converters;

internal class UtcDateTimeConverter : IsoDateTimeConverter
{
    public UtcDateTimeConverter()
    {
        DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
    }
}
