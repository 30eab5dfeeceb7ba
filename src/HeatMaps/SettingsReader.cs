using Newtonsoft.Json;

namespace HeatMaps
{
    /// <summary>Reads a plug-in's settings given as text from outside (JSON of the settings' properties).</summary>
    public static class SettingsReader
    {
        public static T Read<T>(string text)
        {
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}
