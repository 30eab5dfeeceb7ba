/*
 * Connects one channel's tracker engine to its settings window while the settings are being
 * edited. Each frame from the host is first shown on the settings control, then converted by the
 * decoding service and handed to the engine's frame processor, and only then processed by the
 * engine. Recognition results are drawn back onto the same control. A derived class's SetSettings
 * fills the fields, and frame handling does nothing while settingsControl is null. The class also
 * copies plugin settings and lists alert zones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using Gardalor;

public abstract class AnalystClientBase : IVideoAnalystClient
{
    public const int MaxChannels = 5;

    protected ChannelSettings _channelSettings;
    protected GeneralSettings _generalSettings;
    protected ISettingsChannelControl settingsControl;
    protected TrackerCore _vAnal;
    protected DecodingService imageConverter;

    protected abstract ISettingsChannelControl CreateSettingsControl();

    public abstract PluginSettings SetSettings(
        Guid channel,
        ISettingsHost settingsHost,
        PluginSettings settings,
        object decodingService);

    public bool NeedFrameDecodingService()
    {
        return true;
    }

    protected void WindowChannelSettingsChanged(ChannelSettings settings)
    {
    }

    private void TrackerRecognitionComplete(RecogResult res)
    {
        if (settingsControl != null) settingsControl.DrawRecogRes(res);
    }

    /// <summary>
    /// The order matters: the decoded frame is given to the frame processor before Process runs on
    /// the same pixels. The cast throws InvalidCastException if the engine's processor is not a
    /// FrameConsumer.
    /// </summary>
    protected virtual void OnNewFrameCame_OnConfigurator(int width, int height, int offset, int stride, byte[] pixels, int bpp)
    {
        if (settingsControl == null) return;
        settingsControl.OnNewFrameCame(width, height, offset, stride, pixels, bpp);
        // The timestamp is wall-clock time when the frame reaches this method, not the time it was
        // captured.
        DateTime dt = DateTime.Now;
        ImageData imageData = new ImageData
        {
            Data = pixels,
            Size = new System.Drawing.Size(width, height),
            BitPerPixel = bpp,
            Stride = stride,
            Timestamp = dt
        };
        DecodedFrame decodedFrame = imageConverter.Convert(pixels, width, height);
        ((FrameConsumer)_vAnal.GetFrameProcessor()).SetDecodedFrame(decodedFrame);
        _vAnal.Process(imageData, null, null);
    }

    public void SetDecodingService(DecodingService h)
    {
        imageConverter = h;
    }

    public void ResetState()
    {
    }

    /// <summary>
    /// This changes the source: null parts are replaced with new defaults before the copy is made.
    /// A null Clone result also becomes a default, so both parts of the copy are never null. The
    /// casts throw if the parts are of other types.
    /// </summary>
    protected virtual PluginSettings CloneSettings(PluginSettings source)
    {
        if (source.generalSettings == null) source.generalSettings = new GeneralSettings();
        if (source.channelSpecificSettings == null) source.channelSpecificSettings = new ChannelSettings();
        var loadSettings = new PluginSettings
        {
            channelSpecificSettings = ((ChannelSettings)source.channelSpecificSettings).Clone() ?? new ChannelSettings(),
            generalSettings = ((GeneralSettings)source.generalSettings).Clone() ?? new GeneralSettings()
        };
        return loadSettings;
    }

    /// <summary>
    /// Each alert gives one zone, keyed by its processor guid and name, and duplicates are kept.
    /// Input that is not ChannelSettings, or has no alerts, gives an empty list rather than null.
    /// </summary>
    public List<VideoAnalystZone> GetZones(object channelSpecificSettings)
    {
        List<VideoAnalystZone> resultZones = new List<VideoAnalystZone>();
        var trackerChannelSpecificSettings = channelSpecificSettings as ChannelSettings;
        if (trackerChannelSpecificSettings == null || trackerChannelSpecificSettings.Alerts == null) return resultZones;
        resultZones.AddRange(trackerChannelSpecificSettings.Alerts.Select(alertSettings => new VideoAnalystZone(alertSettings.ProcessorGuid, alertSettings.Name)));
        return resultZones;
    }

    /// <summary>
    /// TrackerClient registers this as the engine's recognition handler. Results that arrive after
    /// settingsControl has been cleared are dropped.
    /// </summary>
    public void TrackResultComplete(RecogResult res)
    {
        if (settingsControl != null)
        {
            settingsControl.DrawRecogRes(res);
        }
    }
}
