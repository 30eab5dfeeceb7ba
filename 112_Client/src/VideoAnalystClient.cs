/*
 * A plugin client that opens the zone editor as a modal dialog for one channel and feeds it live
 * frames from the settings host while it is open. It returns new settings only when the user
 * saved. The frame callback and the dialog teardown share _optionsEditor and lock on the editor
 * object. Each detection area is exposed as a zone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using CrowdCounter.Common;
using Localization;

[PluginHasSettings]
[PluginGUILocalizedName("Plugins.CrowdCounter.CrowdCounterPluginName")]
[AssemblyMarker]
[Guid("65051ABD-6493-4078-A187-628A1E04FCEF")]
class PluginClient : IVideoAnalystClient
{
    CrowdCounterOptionsEditor _optionsEditor;

    public PluginSettings SetSettings(Guid channel, ISettingsHost settingsHost, PluginSettings settings, object decodingService, IPluginClientToolSet pluginClientToolSet)
    {
        var chSpecSettings = (CrowdCounterSettings)settings.channelSpecificSettings;
        // A channel without stored settings starts from the defaults.
        chSpecSettings = chSpecSettings == null ? CrowdCounterSettings.DefaultSettings() : new CrowdCounterSettings( chSpecSettings);
        _optionsEditor = new CrowdCounterOptionsEditor( chSpecSettings );
        // The owner is the window that is currently active, or null when there is none.
        _optionsEditor.Owner = Application.Current?.Windows.OfType<Window>().SingleOrDefault( x => x.IsActive );
        // The frame handler is registered before ShowDialog blocks, so frames reach the editor
        // while it is open.
        settingsHost.SetFramesHandler(OnFrameReceived);
        _optionsEditor.ShowDialog();
        bool needSaveSettings = _optionsEditor.NeedSaveSettings;
        if (needSaveSettings)
            chSpecSettings = new CrowdCounterSettings( _optionsEditor.Settings );

        // The field is cleared under the lock that OnFrameReceived takes, so any later frame finds
        // null and is dropped.
        lock (_optionsEditor)
        {
            _optionsEditor = null;
        }
        if (chSpecSettings != null)
        {
            // The mode is forced to Traffic whatever the stored value was.
            chSpecSettings.Mode = CrowdCounterMode.Traffic;
        }

        // Without a save, the caller's original settings object is returned, and the Traffic mode
        // set above does not reach it.
        return needSaveSettings 
            ?  new PluginSettings(){generalSettings = settings.generalSettings, channelSpecificSettings = chSpecSettings}
            : settings;
    }
    public bool NeedFrameDecodingService()
    {
        return false;
    }
    //produce copy of thread safe (readonly) settings for passing around
    public object GetChannelSpecificSettingsCopy(object channelSpecificSettings)
    {
        return SettingsCloner.Clone<object>(channelSpecificSettings);
    }
    public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        var zones = new List<VideoAnalystZone>();
        var conf  = (CrowdCounterSettings)channelSpecificSettings;
        for (int i = 0; i < conf.DetectionAreas.Count; ++i)
        {
            // One zone per detection area, named after the area and carrying Guid.Empty as its
            // identifier.
            zones.Add(new VideoAnalystZone(Guid.Empty, conf.DetectionAreas[i].Name));
        }
        return zones;
    }
    void OnFrameReceived(int width, int height, int offset, int stride, byte[] pixels, int bitsPerPixel)
    {
        // A local copy is used so that the field being cleared mid-call cannot cause a null call.
        var editor = _optionsEditor;
        if (editor != null)
        {
            lock (editor)
                editor.UpdateFrame(width, height, offset, stride, pixels, bitsPerPixel);
        }
    }
}
