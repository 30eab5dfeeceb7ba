/*
 * Shows a modal editor for one channel's face detector settings and returns the result. When the
 * channel has no settings yet, they are seeded from the channel's legacy face detector
 * configuration if that is enabled, and from defaults otherwise. Existing settings are passed
 * through the FaceDetectorSettings constructor before editing. The client also reports no zones
 * and no need for frame decoding.
 */
using Gardalor.Analysis;
using FaceDetector.Common;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.Config;

[PluginHasSettings]
[PluginGUILocalizedName("Configurator.ChannelTab.FaceDetector")]
[Guid("57EA4B56-559B-4AB7-B8A7-80EB116BF56D")]
internal sealed class FaceDetectorClient : IVideoAnalystClient
{
    public PluginSettings SetSettings(global::System.Guid channelId, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
        // A null value selects the seeding path below; a non-null value of another type throws
        // InvalidCastException on this cast.
        FaceDetectorSettings s = (FaceDetectorSettings)(settings.channelSpecificSettings);
        if (s == null)
        {
            var cConfig = (CommonConfig)settingsHost.CommonConfig;
            if (cConfig != null)
            {
                var channel = cConfig.ChannelsConfig.GetChannel(channelId);
                // A channel id missing from the config gives a null description, which falls
                // through to the default settings.
                IChannelDescription chConf = channel == null ? null : new SecChannelDescription(channel);
                if (chConf != null && chConf.IsLegacyFaceDetectorEnabled)
                {
                    s = new FaceDetectorSettings(chConf);
                }
                else
                {
                    s = FaceDetectorSettings.GetDefaultSettings();
                }
            }
            else
            {
                s = FaceDetectorSettings.GetDefaultSettings();
            }
        }
        else
        {
            s = new FaceDetectorSettings(s);
        }
        FaceDetectorSettingsViewModel viewModel = new FaceDetectorSettingsViewModel(s);
        FaceDetectorSettingsEditor view = new FaceDetectorSettingsEditor();
        view.DataContext = viewModel;

        // ShowDialog returns bool?, so only an explicit true builds new settings; false or null
        // both reach the return of the untouched input.
        if (view.ShowDialog() == true)
        {
            // General settings carry over as they are. The channel part holds the rebuilt settings
            // only if the OK handler ran RebuildSettings; otherwise it is the object passed to the
            // view model.
            return new PluginSettings()
            {
                generalSettings = settings.generalSettings,
                channelSpecificSettings = viewModel.GetSettings()
            };
        }

        return settings;
    }
    public bool NeedFrameDecodingService()
    {
        return false;
    }

    public List<Gardalor.Analysis.VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        return new List<VideoAnalystZone>();
    }
    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        return JsonSettingsSerializer.Copy<object>(channelSpecificSettings);
    }
}
