/*
 * Exposes one installed video analyst's settings for one channel as JSON, and writes JSON edits
 * back. Stored settings come in two byte-serialized parts. The general part lives in the common
 * config, keyed by analyst id, and the channel-specific part lives in the channel.
 * GetPluginSettings reads both into a PluginSettings object, the analyst instance converts between
 * that object and JSON, and SavePluginSettings writes the non-null parts back. Whether the analyst
 * is on for the channel is kept separately, as its id in the channel's attached list, and is
 * reported and changed through an added "Enabled" property.
 */
using System;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using Newtonsoft.Json.Linq;

internal class AnalystSettingsManager
{
    #region Private members

    private const string EnabledPropertyName = "Enabled";
    private readonly Guid _analystId;
    private readonly VideoAnalyst _videoAnalyst;
    private readonly IJsonConverter _jsonConverter;

    #endregion

    #region Constructors

    /// <summary>
    /// Throws RestUnknownException during construction if the id is not in the analyst registry, so
    /// a constructed manager refers to an installed analyst.
    /// </summary>
    public AnalystSettingsManager(Guid analystId)
    {
        _analystId = analystId;
        _videoAnalyst = GetVideoAnalystInstance(analystId);

        // The converter reads and writes enums by name, which shapes the JSON the analyst produces
        // and accepts.
        _jsonConverter = new NewtonsoftJsonConverter();
    }

    #endregion

    /// <summary>
    /// Returns the analyst's own JSON for the stored settings plus an "Enabled" flag, which is true
    /// only when the channel's attached list holds this analyst id.
    /// </summary>
    public object GetAnalystSettings(CommonConfig commonConfig, SecChannel secChannel)
    {
        var settings = GetPluginSettings(commonConfig, secChannel);
        var jsonObject = JObject.Parse(_videoAnalyst.ConvertToJsonSettings(settings, _jsonConverter));
        
        var analystAttached = secChannel.AttachedAnalysts.Contains(_analystId);
        // JObject.Add throws if the analyst's JSON already contains a property with this name.
        jsonObject.Add(EnabledPropertyName, analystAttached);

        return jsonObject;
    }

    /// <summary>
    /// Reads the current settings, lets the analyst merge the JSON into them, then stores the
    /// result; the attached list is not touched here, which EnableOrDisableAnalyst handles.
    /// </summary>
    public void ModifyAnalystSettings(CommonConfig commonConfig, SecChannel secChannel, string settingsJson)
    {
        var settings = GetPluginSettings(commonConfig, secChannel);
        var newSettings = _videoAnalyst.ConvertJsonSettingsToPluginSettings(settingsJson, settings, _jsonConverter);
        SavePluginSettings(commonConfig, secChannel, newSettings);
    }

    /// <summary>
    /// Does nothing when the JSON has no "Enabled" property. Otherwise it adds or removes the id,
    /// with Contains checks so the list never holds it twice. It then recomputes UseAnalysts from
    /// the whole list: disabling the channel's only analyst sets it to false, while disabling one
    /// of two leaves it true.
    /// </summary>
    public void EnableOrDisableAnalyst(SecChannel secChannel, string settingsJson)
    {
        var enabled = GetEnabledParameter(settingsJson);
        if (enabled is null)
            return;

        if (enabled.Value)
        {
            if (!secChannel.AttachedAnalysts.Contains(_analystId))
                secChannel.AttachedAnalysts.Add(_analystId);
        }
        else
        {
            if (secChannel.AttachedAnalysts.Contains(_analystId))
                secChannel.AttachedAnalysts.Remove(_analystId);
        }

        secChannel.UseAnalysts = secChannel.AttachedAnalysts.Any();
    }

    private bool? GetEnabledParameter(string jsonString)
    {
        // Parsing throws on invalid JSON or on a root that is not an object, and the property
        // lookup below matches the exact name.
        var analystSettingsObject = JObject.Parse(jsonString);
        var enabledProperty = analystSettingsObject.GetValue(EnabledPropertyName);
        if (enabledProperty is null)
            return null;

        return enabledProperty.Value<bool>();
    }

    /// <summary>
    /// Either part stays null when nothing is stored; the general part stays null when the common
    /// config has no entry for the id, or the entry is null or zero bytes long.
    /// </summary>
    private PluginSettings GetPluginSettings(CommonConfig commonConfig, SecChannel secChannel)
    {
        var pluginSettings = new PluginSettings();

        pluginSettings.channelSpecificSettings = null;

        var channelSpecificSettingsHelper = new ChannelSpecificSettingsHelper();
        pluginSettings.channelSpecificSettings =
            channelSpecificSettingsHelper.FindAndDeserializeSettingsInChannel(_analystId, secChannel);

        pluginSettings.generalSettings = null;

        if (!commonConfig.PluginSettings.ContainsKey(_analystId))
            return pluginSettings;

        var generalSettings = commonConfig.PluginSettings[_analystId];

        if (generalSettings == null || generalSettings.Length == 0)
            return pluginSettings;

        using (var stream = new MemoryStream(generalSettings))
        {
            pluginSettings.generalSettings = ConfigSerializer.Deserialize(stream);
        }

        return pluginSettings;
    }

    /// <summary>
    /// A null part is skipped, so its stored bytes stay as they were; a non-null part replaces or
    /// creates the entry under the analyst id.
    /// </summary>
    private void SavePluginSettings(CommonConfig commonConfig, SecChannel secChannel, PluginSettings newSettings)
    {
        if (newSettings.channelSpecificSettings != null)
        {
            using (var stream = new MemoryStream())
            {
                ConfigSerializer.Serialize(stream, newSettings.channelSpecificSettings);
                secChannel.AnalystsSettings[_analystId] = stream.ToArray();
            }
        }

        if (newSettings.generalSettings != null)
        {
            using (var stream = new MemoryStream())
            {
                ConfigSerializer.Serialize(stream, newSettings.generalSettings);
                commonConfig.PluginSettings[_analystId] = stream.ToArray();
            }
        }
    }

    /// <summary>
    /// Creates a new instance of the registered type on every call, so managers do not share an
    /// analyst instance.
    /// </summary>
    private VideoAnalyst GetVideoAnalystInstance(Guid id)
    {
        if (!AnalystRegistry.GetInstance().Analysts.TryGetValue(id, out AnalystRegistration registration))
            throw new RestUnknownException($"Analyst with Id = {id} is not installed on the server");

        return Activator.CreateInstance(registration.AnalystType) as VideoAnalyst;
    }
}
