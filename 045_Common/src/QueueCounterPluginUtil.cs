/*
 * Converts plugin settings to and from the JSON shape of the REST DTOs and checks the result.
 * Serialize writes out only the channel's detection zones. Deserialize reads zones from JSON,
 * falls back to the zones already in effect when the JSON carries none, and then runs
 * ChannelSettingsValidator, which throws RestParsingException on the first rule that fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Rest.Exceptions;
using Gardalor.Rest.Exceptions.ErrorCode;
using Localization;
using QueueCounter.Common;
using QueueCounter.Common.Rest.Dto;

public class PluginSettingsConverter
{
    readonly IJsonConverter _jsonConverter;
    readonly ChannelSettingsValidator _validator;
    public PluginSettingsConverter(IJsonConverter jsonConverter)
    {
        _jsonConverter = jsonConverter;
        _validator = new ChannelSettingsValidator();
    }

    public string Serialize(PluginSettings settings)
    {
        var restSet = new RestPluginSettings();
        // Falls back to one default zone when channelSpecificSettings is null or of another type.
        var channelSettings = settings.channelSpecificSettings as ChannelSpecificSettings
                              ?? ChannelSpecificSettings.GetDefaultSettings();
        restSet.ChannelSettings = new QueueCounterRestChannelSettings()
        {
            DetectionZones = channelSettings.DetectionZones
        };
        var jsonString = _jsonConverter.SerializeObj(restSet);
        return jsonString;
    }

    /// <summary>
    /// Only channelSpecificSettings is assigned on the returned value; nothing else from
    /// currentSettings is copied over.
    /// </summary>
    public PluginSettings Deserialize(string json, PluginSettings currentSettings)
    {
        PluginSettings pluginSettings = default(PluginSettings);
        var restPluginSettings = _jsonConverter.DeserializeObj<RestPluginSettings>(json);
        var settings
            = currentSettings.channelSpecificSettings as ChannelSpecificSettings ?? ChannelSpecificSettings.GetDefaultSettings();

        // A null parse result, a missing ChannelSettings or a missing DetectionZones keeps the
        // current zones. An empty list in the JSON is used as it is and then fails the zone-count
        // check.
        List<QueueDetectionZone> detectionZones = restPluginSettings?.ChannelSettings?.DetectionZones
                                                  ?? settings.DetectionZones;
        var newChannelSettings = new ChannelSpecificSettings(detectionZones);

        // Validation runs before assignment, so invalid input throws and no settings are returned.
        _validator.Validate(newChannelSettings);

        pluginSettings.channelSpecificSettings = newChannelSettings;

        return pluginSettings;
    }
}

public class ChannelSettingsValidator
{
    /// <summary>
    /// Accepts names of 1 to 10 characters made of Latin or А–Я/а–я Cyrillic letters, digits or
    /// whitespace. For example, "Zone 1" passes, while "Checkout 12" (11 characters) and "Zone_1"
    /// fail.
    /// </summary>
    private readonly Regex _zoneNameRegex = new Regex(@"^[A-Za-zА-Яа-я0-9\s]{1,10}$");
    private const int MinZoneCount = 1;
    private const int MaxZoneCount = 6;
    private const int MinAllowedCount = 1;
    private const int MaxAllowedCountLimit = 99;
    
    public void Validate(ChannelSpecificSettings settings)
    {
        var zoneCount = settings.DetectionZones.Count;
        // Inclusive bounds, so 0 or 7 zones throw.
        if (zoneCount < MinZoneCount || zoneCount > MaxZoneCount)
        {
            throw new RestParsingException(string.Format("Zone count must be from {0} to {1}",
                MinZoneCount,
                MaxZoneCount));
        }

        // Stops at the first invalid zone, and the error message names that zone's Id.
        foreach (var zone in settings.DetectionZones)
        {
            var isCorrectName = _zoneNameRegex.IsMatch(zone.Name);
            if (!isCorrectName) throw new RestParsingException(string.Format("Zone with Id = {0} has incorrect Name (zone name can contains from 1 to 10 characters, including letters (a-z), numbers (0-9) and whitespaces)", zone.Id));

            // Inclusive range 1..99, so 0 and 100 are rejected.
            var isCorrectAllowedCount = zone.MaxAllowedCount >= MinAllowedCount && zone.MaxAllowedCount <= MaxAllowedCountLimit;
            if (!isCorrectAllowedCount) throw new RestParsingException(string.Format("Zone with Id = {0} has incorrect MaxAllowedCount (doesn't belong range from {1} to {2})", zone.Id, MinAllowedCount, MaxAllowedCountLimit));
        }
    }
}
