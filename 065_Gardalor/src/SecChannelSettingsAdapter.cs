/*
 * Exposes a SecChannel through the IChannelRuntimeSettings interface, reading and writing its
 * properties directly so the channel holds every value. Nullable flags on the interface are read
 * from the channel's plain booleans, and writes convert null to false. The built-in analyst
 * settings travel as JSON: the getter delegates to CameraAnalyticsExtensions, and the setter
 * serializes the value into CameraBuiltInAnalystSettingsJson.
 */
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Tour;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

//###########################################################################
public class SecChannelSettingsAdapter : IChannelRuntimeSettings
{
    public SecChannelSettingsAdapter(SecChannel secChannel)
    {
        SecChannel = secChannel;
    }

    public SecChannel SecChannel { get; }

    int IChannelRuntimeSettings.SoundVolume
    {
        get
        {
            return SecChannel.SoundVolume;
        }

        set
        {
            SecChannel.SoundVolume = value;
        }
    }

    public PanoramicMode PanoramicMode { get => SecChannel.PanoramicMode; set => SecChannel.PanoramicMode = value; }

    bool? IChannelRuntimeSettings.IsIoActive
    {
        get => SecChannel.IsIOProcessingOn;
        // GetValueOrDefault turns a null write into false, because the channel flag cannot hold
        // null. The same holds for the other flag properties below.
        set => SecChannel.IsIOProcessingOn = value.GetValueOrDefault();
    }

    bool? IChannelRuntimeSettings.IsPtzActive
    {
        get => SecChannel.IsPTZ;
        set => SecChannel.IsPTZ = value.GetValueOrDefault();
    }

    bool? IChannelRuntimeSettings.IsSoundActive
    {
        get => SecChannel.IsSoundOn;
        set => SecChannel.IsSoundOn = value.GetValueOrDefault();
    }

    bool? IChannelRuntimeSettings.IsTransmitSoundActive
    {
        get => SecChannel.IsTransmitSoundOn;
        set => SecChannel.IsTransmitSoundOn = value.GetValueOrDefault();
    }

    public WasherParameters WasherParameters { get => SecChannel.WasherParameters; set => SecChannel.WasherParameters = value; }

    public List<PtzTour> PtzTours { get => SecChannel.PTZTours; set => SecChannel.PTZTours = value; }

    bool? IChannelRuntimeSettings.IsSecureConnectionEnabled
    {
        get => SecChannel.IsSecureConnectionEnabled;
        set => SecChannel.IsSecureConnectionEnabled = value.GetValueOrDefault();
    }

    CameraBuiltInAnalystSettingsHolder IChannelRuntimeSettings.CameraBuiltInAnalystSettings
    {
        get
        {
            return CameraAnalyticsExtensions.GetBuiltInAnalystSettings(SecChannel);
        }

        set
        {
            // Cleared first, so a null value or a serialization error leaves an empty string
            // instead of the previous settings.
            SecChannel.CameraBuiltInAnalystSettingsJson = string.Empty;

            try
            {
                if (value == null)
                {
                    return;
                }

                // TypeNameHandling.Auto writes type names where a value's runtime type differs
                // from its declared type, so derived settings classes can be told apart when the
                // JSON is read back.
                var settingsStr = JsonConvert.SerializeObject(value, Formatting.Indented, new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });

                SecChannel.CameraBuiltInAnalystSettingsJson = settingsStr;
            }
            catch (Exception ex)
            {
                ErrorLogger.ReportException(ex, "Error while parsing built in camera analyst settings");
            }
        }
    }
}
