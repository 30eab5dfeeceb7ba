/*
 * Json.NET ISO date converter whose format is fixed to millisecond precision with a trailing Z.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

class UtcMillisecondsDateTimeConverter : IsoDateTimeConverter
{
    public UtcMillisecondsDateTimeConverter()
    {
        DateTimeFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
    }
}
