using System;
using System.Linq;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;

namespace FaceRecognition.Client.Common
{
    /// <summary>
    /// Reads a channel's camera analysts' settings with the host's JSON converter (set by the client plug-in at its
    /// start): whether the camera measures face temperature.
    /// </summary>
    internal static class BuiltInCameraSettingsProvider
    {
        public static IJsonConverter JsonConverter { get; set; }

        /// <summary>True when the channel's camera analysts' settings hold thermal measurement settings.</summary>
        public static bool IsThermalCameraAnalystEnabled(IChannelDescription channel)
        {
            if (channel == null || JsonConverter == null || string.IsNullOrEmpty(channel.CameraBuiltInAnalystSettingsJson))
                return false;
            try
            {
                var holder = JsonConverter.DeserializeObj<CameraBuiltInAnalystSettingsHolder>(channel.CameraBuiltInAnalystSettingsJson);
                return holder?.CameraBuiltInAnalystsSettings != null && holder.CameraBuiltInAnalystsSettings.OfType<ThermalMeasurementSettings>().Any();
            }
            catch (Exception e)
            {
                LogManager.LogException(e, "Camera built-in analyst settings deserialization error.");
                return false;
            }
        }
    }
}
