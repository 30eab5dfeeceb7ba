/*
 * A video-analysis plugin that turns sampled motion maps into heat-map preview events and periodic
 * dump events. Initialize creates the accumulator and, when channel settings ask for saving, an
 * auto-unloader that Dispose stops. ProcessFrame gates each frame by the sample period and then
 * accumulates it. It also emits a preview event on the preview period and a dump event on the dump
 * period. Settings are edited in a WPF dialog, and external settings text can be converted to a
 * binary-serialized form.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using HeatMaps;
using HeatMaps.Logic;

[PluginHasSettings]
[PluginGUILocalizedName("Plugins.HeatMaps.HeatMapPluginName")]
[Guid("EDF48EE0-78B0-45C0-93A0-98E739996124")]
public class HeatMapPlugin2 : VideoAnalyst
{
    private HeatMapAccumulator accumulator;
    private HeatMapAutoUnloader autoUnloader;

    public bool AllowsConcurrentRuns()
    {
        return true;
    }

    public override void Initialize(Guid channelId, IPluginAnalystToolSet toolSet, PluginEnvironment pluginEnvironment)
    {
        this.accumulator = new HeatMapAccumulator();
        // The accumulator is created before this check, so frames can still be processed when the
        // settings are missing or of another type.
        var pluginSettings = pluginEnvironment.pluginSettings.channelSpecificSettings as HeatMapChannelSpecificSettings;
        if (pluginSettings == null)
            return;
        if (pluginSettings.IsSaveHMData)
        {
            this.autoUnloader =
                new HeatMapAutoUnloader(toolSet.ConfigReader, toolSet.ArchiveEventsReader);
        }
    }

    public override void ProcessFrame(ImageData imageData, MotionMap motionMap, BackgroundImage backgroundImage)
    {
        DateTime imageTimestamp = imageData.Timestamp;
        // A rejected frame skips the preview and dump checks as well, so those checks only run on
        // sampled frames.
        if (!this.accumulator.TryTickSample(imageTimestamp))
            return;

        // A null motion map adds nothing, but the preview and dump checks below still run for this
        // frame.
        if (motionMap != null)
        {
            this.accumulator.Accumulate(motionMap);
        }
        if (accumulator.IsPreviewDue(imageTimestamp))
        {
            // The stream is disposed after the event is raised, so the event must use its data
            // during Invoke.
            using (var imageStream = this.accumulator.GetPreviewImage())
            {
                if (imageStream != null)
                {
                    var showOnScreenEvent = new HeatMapShowOnScreenEvent(imageStream);
                    GenerateEvent.Invoke(showOnScreenEvent, false);
                }
            }
        }
        if (this.accumulator.IsDumpDue(imageTimestamp))
        {
            // A null result, which happens when all counts are equal or nothing was accumulated,
            // produces no event, but the counters are still reset for the next period.
            var field = accumulator.GetDbDump(imageTimestamp);
            if (field != null)
            {
                HeatMapDbDumpEvent heatMapEvent = new HeatMapDbDumpEvent(field);
                GenerateEvent.Invoke(heatMapEvent, false);
            }
        }
    }

    public override void Dispose()
    {
        autoUnloader?.Stop();
    }

    public override PluginSettings ShowSettings(Guid channelId, ISettingsHost settingsHost, PluginSettings pluginSettings)
    {
        // If the dialog is not accepted, the incoming settings are returned unchanged inside a new
        // PluginSettings.
        var pluginChannelSettings = pluginSettings.channelSpecificSettings as HeatMapChannelSpecificSettings;
        var pluginGeneralSettings = pluginSettings.generalSettings as HeatMapGeneralSettings;
        var heatMapSettingsWindow = new HeatMapSettingsWindow(channelId, pluginChannelSettings, pluginGeneralSettings)
        {
            Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault(x => x.IsActive)
        };
        heatMapSettingsWindow.ShowDialog();
        if (heatMapSettingsWindow.DialogResult == true)
        {
            pluginGeneralSettings = heatMapSettingsWindow.GetGeneralSettings();
            pluginChannelSettings = heatMapSettingsWindow.GetChannelSettings();
        }
        return new PluginSettings
        {
            generalSettings = pluginGeneralSettings,
            channelSpecificSettings = pluginChannelSettings
        };
    }

    public byte[] ConvertExternalSettings(string externalSettingsText)
    {
        // Returned empty when the mapper yields no channel settings.
        byte[] result = new byte[0];
        var externalSettings = SettingsReader.Read<HeatMapSettingsExternal>(externalSettingsText);
        var pluginSettings = HeatMapSettingsMapper.ToChannelSettings(externalSettings);
        if (pluginSettings == null)
            return result;
        using (var memoryStream = new System.IO.MemoryStream())
        {
            var formatter = new BinaryFormatter();
            formatter.Serialize(memoryStream, pluginSettings);
            result = memoryStream.ToArray();
        }
        return result;
    }
}
