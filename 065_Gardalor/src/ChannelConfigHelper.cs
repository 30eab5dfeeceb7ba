/*
 * Editing helper over a ChannelsConfig that proposes default names for new channels and security
 * objects from current counts. It also fills a channel's default scenario event handlers from the
 * registered event descriptions and builds per-plugin analyst settings for a channel. For the
 * settings, a plugin whose descriptor has a client type is instantiated to make a channel-specific
 * copy of the parsed settings, which is serialized back to bytes. Every other plugin keeps its
 * stored bytes unchanged.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor.Action_;
using Gardalor.Scenario;
using Gardalor.Analysis;
using Gardalor.MetadataEventProcessingPlugin;
using Gardalor.MetadataEventProcessingPlugin.Forms;
using Gardalor.Localization;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ImageRotation;
using Gardalor.ImageQualityOperations;
using Gardalor.Type;
using Gardalor.Environment;
using Gardalor.Config;
using Localization.Strings;

public class ChannelConfigHelper
{
    readonly ChannelsConfig _channelsConfig;

    public ChannelConfigHelper(ChannelsConfig channelsConfig)
    {
        _channelsConfig = channelsConfig;
    }

    public string GetNextChannelName()
    {
        // The number is the current count plus one, so with 3 channels the localized template is
        // formatted with 4.
        int item = _channelsConfig.SecChannelsCount + 1;
        return string.Format(Strings.Configurator.ChannelsConfigEditor.ChannelName, item);
    }

    public string GetNextSecObjectName()
    {
        int item = _channelsConfig.SecObjectsCount + 1;
        return string.Format(Strings.Configurator.ChannelsConfigEditor.SecurityObjectName, item);
    }

    public void FillDefaultActionsForSecChannel(SecChannel ch)
    {
        foreach (var description in ClientPluginRegistry._KS9rZF05b1uhKZWUPQm6MCUbgPr().EventDescriptions.Values)
        {
            // Descriptions marked as not used in scenarios, or with no default actions, get no
            // handler entry at all.
            if (description.NotUseInScenarios || !description.ActionsByDefault.Any<object>())
                continue;
            var scenarioActionList = new List<ScenarioAction>();
            // Each default-action marker yields one ScenarioAction owned by and targeting only
            // this channel, with broadcast off. The four checks are independent, so one event can
            // get several actions in the order alarm, enable recording, disable recording, log.
            // The chained local variables all refer to the same object.
            if (description.ActionsByDefault.Any((Func<object, bool>) (x => x is EventGeneratesAlarmByDefault)))
            {
                var scenarioAction = new ScenarioAction();
                scenarioAction.OwnerChannelId = ch.Id;
                ScenarioAction scenarioAction1 = scenarioAction;
                scenarioAction.ChannelIdList.Add(ch.Id);
                var scenarioAction2 = scenarioAction1;
                scenarioAction2.UseBroadcast = false;
                var scenarioAction3 = scenarioAction2;
                scenarioAction3.Action = new GenerateAlarmAction();
                scenarioActionList.Add(scenarioAction3);
            }
            if (description.ActionsByDefault.Any((Func<object, bool>) (x => x is EventEnableRecordingByDefault)))
            {
                var scenarioAction1 = new ScenarioAction();
                scenarioAction1.OwnerChannelId = ch.Id;
                ScenarioAction scenarioAction2 = scenarioAction1;
                scenarioAction1.ChannelIdList.Add(ch.Id);
                var scenarioAction3 = scenarioAction2;
                scenarioAction3.UseBroadcast = false;
                var scenarioAction4 = scenarioAction3;
                scenarioAction4.Action = new EnableRecAction(RecordInitiatorTypes.VideoAnalytics);
                scenarioActionList.Add(scenarioAction4);
            }
            if (description.ActionsByDefault.Any((Func<object, bool>) (x => x is EventDisableRecordingByDefault)))
            {
                var scenarioAction1 = new ScenarioAction();
                scenarioAction1.OwnerChannelId = ch.Id;
                ScenarioAction scenarioAction2 = scenarioAction1;
                scenarioAction1.ChannelIdList.Add(ch.Id);
                var scenarioAction3 = scenarioAction2;
                scenarioAction3.UseBroadcast = false;
                var scenarioAction4 = scenarioAction3;
                scenarioAction4.Action = new DisableRecAction(RecordInitiatorTypes.VideoAnalytics);
                scenarioActionList.Add(scenarioAction4);
            }
            if (description.ActionsByDefault.Any((Func<object, bool>) (x => x is EventAddToDoorphoneLogByDefault)))
            {
                var scenarioAction1 = new ScenarioAction();
                scenarioAction1.OwnerChannelId = ch.Id;
                ScenarioAction scenarioAction2 = scenarioAction1;
                scenarioAction1.ChannelIdList.Add(ch.Id);
                var scenarioAction3 = scenarioAction2;
                scenarioAction3.UseBroadcast = false;
                var scenarioAction4 = scenarioAction3;
                scenarioAction4.Action = new AddToEventsLogAction();
                scenarioActionList.Add(scenarioAction4);
            }
            // Dictionary.Add throws if the channel already has a handler for this event GUID, so a
            // second call on the same channel fails. When none of the four markers is present, an
            // empty action list is still added.
            ch.EventHandlers.Add(description.GUID, scenarioActionList);
        }
    }

    /// <summary>
    /// Returns one entry for each key in channel.AnalystsSettings. Stored bytes are copied as they
    /// are when the plugin is unknown to the registry, when its descriptor's type field is null, or
    /// when no parsed settings are found for the channel.
    /// </summary>
    public Dictionary<Guid, byte[]> GetAnalystsSettingsForChannel(SecChannel channel)
    {
        var result = new Dictionary<Guid, byte[]>();
        foreach (var dic in channel.AnalystsSettings)
        {
            AnalystPluginInfo descriptor;
            if (!ClientPluginRegistry._KS9rZF05b1uhKZWUPQm6MCUbgPr()._uZacdg3Kt0HcVav0ncIa8Yeom5fA.TryGetValue(dic.Key, out descriptor) ||
                descriptor._js9UPyJuekTtz3N3EwlCVG39Oid == null)
            {
                result.Add(dic.Key, dic.Value);
            }
            else
            {
                // A fresh client instance is created for each entry through the type's
                // parameterless constructor; the cast throws if the type does not implement
                // IVideoAnalystClient.
                var va = (IVideoAnalystClient)Activator.CreateInstance(descriptor._js9UPyJuekTtz3N3EwlCVG39Oid);
                var settingsForChannel = GetAnalyticSpecificSettingsForChannel(dic.Key, channel);
                if (settingsForChannel == null)
                {
                    result.Add(dic.Key, dic.Value);
                }
                else
                {
                    var channelSpecificCopy = va.GetChannelSpecificSettingsCopy(settingsForChannel);
                    var ms = new MemoryStream();
                    // The channel-specific copy is written into the memory stream by this call,
                    // and the stream's full contents become the entry's value.
                    SettingsDeserializer._YeGxn8b9cn7cvk7IFYfmIozsVBH(ms, channelSpecificCopy);
                    result.Add(dic.Key, ms.ToArray());
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns null for a null channel, for a plugin not attached to the channel, or when neither
    /// settings map has non-null bytes for it. Analyst settings are checked before event-processor
    /// settings, so the first non-null entry wins.
    /// </summary>
    object GetAnalyticSpecificSettingsForChannel(Guid pluginId, SecChannel channel)
    {
        object result = null;
        if (channel == null)
        {
            return result;
        }
        var channelId = channel.Id;
        try
        {
            if (channel.IsAttachedAnalyst(pluginId))
            {
                byte[] settings;
                var settingsReader = new _KoppYtWHAORSs2K5ktf2ij38cgF();
                if (channel.AnalystsSettings.TryGetValue(pluginId, out settings) && settings != null)
                {
                    result = settingsReader._IEsBYiMSp9Rdgm4KOy9JWTi99o3(pluginId, settings);
                }
                else if (channel.EventProcessorsSettings.TryGetValue(pluginId, out settings) && settings != null)
                {
                    result = settingsReader._IEsBYiMSp9Rdgm4KOy9JWTi99o3(pluginId, settings);
                }
            }
            return result;
        }
        catch (Exception ex)
        {
            // The channel id is captured before the try so that the logged and rethrown message
            // can name both the plugin and the channel; the original error is kept as the inner
            // exception.
            var wException = new GardalorException(string.Format("Не удалось получить настройки плагина {0} на канале {1}", pluginId, channelId), ex);
            ErrorLogger.ReportException(wException, string.Empty);
            throw wException;
        }
    }
}
