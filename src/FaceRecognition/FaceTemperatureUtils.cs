/*
 * Reads the camera's maximum face temperature from a channel's built-in analyst settings JSON,
 * with 37.5 °C as the fallback. Deserialization uses TypeNameHandling.Auto, which lets "$type"
 * entries in the JSON choose the concrete classes. Before that, ContainsOnlyAnalystSettingsTypes
 * scans every "$type" and refuses names outside the two settings assemblies. Any exception on this
 * path is logged and turns into the fallback value, including that refusal and malformed JSON.
 */
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace FaceRecognition
{
    public static class FaceTemperatureUtils
    {
        public static float GetMaxFaceTemperatureDegreesCelsius(IChannelDescription channelDescription)
        {
            try
            {
                if (string.IsNullOrEmpty(channelDescription.CameraBuiltInAnalystSettingsJson))
                {
                    return 37.5f;
                }
                // This check must run before DeserializeObject, because with TypeNameHandling.Auto
                // the type named by "$type" is instantiated during deserialization.
                if (!ContainsOnlyAnalystSettingsTypes(channelDescription.CameraBuiltInAnalystSettingsJson))
                {
                    throw new JsonSerializationException("Unexpected type in camera built-in analyst settings.");
                }
                var builtInSettings = JsonConvert.DeserializeObject<CameraBuiltInAnalystSettingsHolder>(
                    channelDescription.CameraBuiltInAnalystSettingsJson,
                    new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto });
                if (builtInSettings.CameraBuiltInAnalystsSettings == null)
                {
                    return 37.5f;
                }
                // The first ThermalMeasurementSettings entry wins. If none is present the loop
                // ends and the method returns the 37.5 default.
                foreach (var tempSettings in builtInSettings.CameraBuiltInAnalystsSettings)
                {
                    if (tempSettings is ThermalMeasurementSettings)
                    {
                        return ((ThermalMeasurementSettings) tempSettings).CameraMaxFaceTemperatureDegreesCelsiusSetting;
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.LogException(e, "Camera thermal settings deserialization error.");
            }
            return 37.5f;
        }

        /// <summary>
        /// Returns true only when every "$type" value is a string of the form "Type, Assembly"
        /// whose trimmed assembly part equals one of the two allowed simple names. A JSON primitive
        /// root has no properties and passes; invalid JSON makes JToken.Parse throw to the caller's
        /// catch.
        /// </summary>
        private static bool ContainsOnlyAnalystSettingsTypes(string json)
        {
            var allowedAssemblies = new[]
            {
                typeof(CameraBuiltInAnalystSettingsHolder).Assembly.GetName().Name,
                typeof(ThermalMeasurementSettings).Assembly.GetName().Name
            };
            var root = JToken.Parse(json) as JContainer;
            if (root == null)
            {
                return true;
            }
            foreach (var property in root.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                var typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
                // A non-string "$type" fails. Any name containing '[' also fails, which rules out
                // generic type names whose arguments could name other assemblies.
                if (typeName == null || typeName.IndexOf('[') >= 0)
                {
                    return false;
                }
                // For example "Ns.Foo, Bar" splits into two parts and parts[1].Trim() gives "Bar";
                // a name with no comma has one part and fails.
                var parts = typeName.Split(',');
                if (parts.Length < 2 || !allowedAssemblies.Contains(parts[1].Trim()))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
