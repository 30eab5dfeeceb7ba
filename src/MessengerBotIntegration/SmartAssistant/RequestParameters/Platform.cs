/*
 * Client platform enum that Json.NET serializes as member names. Its values start at 1, so GTK is
 * 6.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Platform
    {
        iOS = 1,
        Android,
        UWP,
        macOS,
        Tizen,
        GTK
    }
}
