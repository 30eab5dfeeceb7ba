using System;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Events;
using Gardalor;
using Gardalor.Events;
using Localization;

namespace PlateRecognition.Common
{
    /// <summary>What the plate client's windows (091) call on PlateRecognitionCommon.</summary>
    public static partial class PlateRecognitionCommon
    {
        /// <summary>
        /// The channel's plate settings: those of the first recognition engine that has any (as the archive export
        /// reads them); null without a tool set or settings.
        /// </summary>
        public static ChannelSettings CurrentSettings(Guid channelId)
        {
            if (HostToolSet == null)
                return null;
            foreach (Guid engineId in RecognitionEnginesIds)
            {
                var settings = HostToolSet.ConfigReader.GetFullPluginSettingsForChannel(engineId, channelId);
                if (settings.channelSpecificSettings is ChannelSettings channelSettings)
                    return channelSettings;
            }
            return null;
        }

        /// <summary>The direction's text where the channel uses directions, else empty (as the archive export writes it).</summary>
        public static string GetDirectionDescr(Guid channelId, int direction)
        {
            ChannelSettings settings = CurrentSettings(channelId);
            if (settings == null || !settings.PluginUseDirection)
                return string.Empty;
            return EnumDescriptionUtils.GetEnumDescriptionFromIntValue(typeof(Directions), direction, LocalizationManager.LocManager).ToString();
        }
    }
}
