/*
 * Converts a channel's plugin settings to and from the REST layer's JSON, which exposes only the
 * channel's DbId. ToJsonSettings wraps DbId in the two small DTOs and serializes them with the
 * injected IJsonConverter. ToPluginSettings deserializes the same shape and merges DbId into a new
 * settings object built from the current one. It validates that object before returning it.
 */
using System;
using Gardalor;
using AutoVPRSPlugin;
using PlateRecognition.Rest.Dto;
using PlateRecognition.Settings.Vit.Validatiors;

namespace PlateRecognition.Rest.Settings
{
    public class VitPlateRecognitionSettingsConverter
    {
        private readonly IJsonConverter _jsonConverter;

        private readonly VitPlateRecognitionSettingsValidator _vitPlateRecognitionSettingsValidator;

        public VitPlateRecognitionSettingsConverter(IJsonConverter jsonConverter)
        {
            _jsonConverter = jsonConverter;
            _vitPlateRecognitionSettingsValidator = new VitPlateRecognitionSettingsValidator();
        }

        public string ToJsonSettings(PluginSettings pluginSettings)
        {
            var restVitPlateRecognitionSettings = new RestVitPlateRecognitionSettings();

            // A missing or differently typed channel settings object falls back to a default
            // ChannelSettings, so the JSON always carries a ChannelSettings entry.
            var channelSettings = pluginSettings.channelSpecificSettings as ChannelSettings ?? new ChannelSettings();
            restVitPlateRecognitionSettings.ChannelSettings = new RestVitPlateChannelSettings
            {
                DbId = channelSettings.DbId
            };

            return _jsonConverter.SerializeObj(restVitPlateRecognitionSettings);
        }

        public PluginSettings ToPluginSettings(string settingsJson, PluginSettings currentSettings)
        {
            var updatedSettings = new PluginSettings();
            var restVitPlateRecognitionSettings = _jsonConverter.DeserializeObj<RestVitPlateRecognitionSettings>(settingsJson);

            // currentSettings must be non-null. Its general settings pass through as they are, or
            // are replaced by defaults when they are not GeneralSettings.
            var currentGeneralSettings = currentSettings.generalSettings as GeneralSettings ?? new GeneralSettings();
            updatedSettings.generalSettings = currentGeneralSettings;

            var currentChannelSettings = currentSettings.channelSpecificSettings as ChannelSettings ?? new ChannelSettings();
            // DbId is written to this new instance, not to the object held by currentSettings.
            var currentSettingsChannel = new ChannelSettings(currentChannelSettings);

            // Only a present DbId overrides the current one. An empty string counts as present
            // and, at 0 characters, passes validation.
            if (restVitPlateRecognitionSettings.ChannelSettings?.DbId != null)
            {
                currentSettingsChannel.DbId = restVitPlateRecognitionSettings.ChannelSettings.DbId;
            }

            // Throws RestParsingException on an invalid DbId, and then no settings are returned.
            _vitPlateRecognitionSettingsValidator.ValidateRestChannelSettings(currentSettingsChannel);
            updatedSettings.channelSpecificSettings = currentSettingsChannel;

            return updatedSettings;
        }
    }
}

namespace PlateRecognition.Rest.Dto
{
    [Serializable]
    internal class RestVitPlateChannelSettings
    {
        public string DbId { get; set; }
    }

    [Serializable]
    internal class RestVitPlateRecognitionSettings
    {
        public RestVitPlateChannelSettings ChannelSettings { get; set; }
    }
}
