/*
 * Describes one synchronization job: its id, on/off flag, portion size, interval, module
 * connection and external-system settings. The external settings live either in a JSON string or,
 * for old data, in a typed legacy object, and GetExternalSystemSettingsString turns either form
 * into a string. The static helpers read and write lists of jobs with Json.NET. They register the
 * legacy converter so that old typed objects become their concrete class on read.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using ExternalSystemDataSync.SyncStatus;
using Newtonsoft.Json;

namespace ExternalSystemDataSync.Settings
{
    [AlarusSerializable]
    [JsonObject]
    [Serializable]
    public class SynchronizationSettings
    {

        /// <summary>
        /// All properties are get-only and there is no parameterless constructor, so Json.NET
        /// builds instances through this one.
        /// </summary>
        public SynchronizationSettings(Guid synchronizationId, bool isEnabled, int synchronizationPortion,
            uint intervalBetweenSynchronizationsMs, ModuleSettings moduleSettings,
            string externalSystemSettingsString, Guid externalSystemType,
            ExternalSystemSettings externalSystemSettings)
        {
            SynchronizationPortion = synchronizationPortion;
            IntervalBetweenSynchronizationsMs = intervalBetweenSynchronizationsMs;
            IsEnabled = isEnabled;
            SynchronizationId = synchronizationId;
            ModuleSettings = moduleSettings;
            ExternalSystemSettingsString = externalSystemSettingsString;
            ExternalSystemSettings = externalSystemSettings;
            ExternalSystemType = externalSystemType;
        }


        /// <inheritdoc />
        [JsonProperty("id", Order = -1)]
        public Guid SynchronizationId { get; }

        /// <inheritdoc />
        [JsonProperty("enabled", Order = -1)]
        public bool IsEnabled { get; }

        /// <inheritdoc />
        [JsonProperty("portion", Order = -1)]
        public int SynchronizationPortion { get; }

        /// <inheritdoc />
        [JsonProperty("interval", Order = -1)]
        public uint IntervalBetweenSynchronizationsMs { get; }

        /// <inheritdoc />
        [JsonProperty("module")]
        public ModuleSettings ModuleSettings { get; }

        /// <inheritdoc />
        [JsonProperty("external", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        [Obsolete("Use ExternalSystemSettingsString")]
        public ExternalSystemSettings ExternalSystemSettings { get; }

        /// <inheritdoc />
        [JsonProperty("external_settings_string")]
        public string ExternalSystemSettingsString { get; }

        /// <inheritdoc />
        [JsonProperty("externalSystemType", Order = -1)]
        public Guid ExternalSystemType { get; }

        public string GetExternalSystemSettingsString()
        {
            // The string form wins when it is set; a null or empty string falls back to
            // serializing the legacy object, so data saved with only an "external" object yields
            // that object's JSON.
            var externalSystemSettingsString = ExternalSystemSettingsString;
            if (string.IsNullOrEmpty(externalSystemSettingsString))
            {
                externalSystemSettingsString = JsonHelper.SerializeToStringAlarus(ExternalSystemSettings);
            }

            return externalSystemSettingsString;
        } 

        public static SynchronizationStatusWithShortDescription DeserializeSyncStatus(
            string seriaizedStatus)
        {
            // TypeNameHandling.None means no type names in the text are used to choose what type
            // to create, so the JSON is read straight into the status record shape.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None
            };
            var statuses = JsonConvert.DeserializeObject<SynchronizationStatusWithShortDescription>(seriaizedStatus,
                settings);

            return statuses;
        }

        public static List<SynchronizationSettings> DeserializeSettings(string seriaizedSettings)
        {
            // The converter applies wherever a value is typed as the legacy base class, choosing
            // Orion, Parsec or file-system settings from its id or name.
            var settings = new JsonSerializerSettings
            {
                Converters =
                    new List<JsonConverter>()
                    {
                        new ExternalSystemSettingsConverter()
                    }
            };
            // Expects a JSON array of jobs.
            var synchronizationSettingses = JsonConvert.DeserializeObject<List<SynchronizationSettings>>(
                seriaizedSettings,
                settings);

            return synchronizationSettingses;
        }

        public static string SerializeSettings(List<SynchronizationSettings> synchronizationSettingses)
        {
            // The converter is registered here too, but because it reports CanWrite as false,
            // Json.NET writes the legacy objects with its default serialization.
            var settings = new JsonSerializerSettings
            {
                Converters =
                    new List<JsonConverter>()
                    {
                        new ExternalSystemSettingsConverter()
                    }
            };
            // The output is indented, and the legacy property is left out when it is null because
            // of its IgnoreAndPopulate handling.
            var serializeObject = JsonConvert.SerializeObject(synchronizationSettingses, settings: settings, formatting: Formatting.Indented);
            return serializeObject;
        }
    }
}
