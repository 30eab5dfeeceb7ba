/*
 * Converts a SecChannel's connection and stream settings into a RestConnectionSettings. The
 * channel's per-stream settings, looked up by stream type, are copied into four
 * RestStreamSettings: main, alternative, second alternative and third alternative. These are
 * grouped into one RestStreamsSettings. The same source values for the main and alternative
 * streams are also copied into flat fields on the connection object.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.SettingsData.Channels;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using System.Linq;

public class ChannelSettingsMapper
{
    /// <summary>
    /// Expects secChannel.StreamsSettings to hold an entry for each of the four stream types read
    /// here, since every section indexes it directly. Nothing is written back to the channel.
    /// </summary>
    public RestConnectionSettings ToRestConnectionSettings(SecChannel secChannel)
    {
        // Each stream block copies five values. Roles is copied with ToList, so the REST object
        // holds its own list of the stream's roles rather than the channel's collection.
        RestStreamsSettings streamsSettings = new RestStreamsSettings
            {
                MainStreamSettings = new RestStreamSettings
                    {
                        VideoStreamEnabled = secChannel.StreamsSettings[StreamTypes.ST_MAIN].IsEnabled,
                        VideoFormat = secChannel.StreamsSettings[StreamTypes.ST_MAIN].Parameters.StreamFormat,
                        VideoAdditionalParams = secChannel.StreamsSettings[StreamTypes.ST_MAIN].Parameters.AdditionalParams,
                        RotationMode = secChannel.StreamsSettings[StreamTypes.ST_MAIN].RotationMode,
                        Roles = secChannel.StreamsSettings[StreamTypes.ST_MAIN].StreamRoles.ToList(),
                    },
                AlternativeStreamSettings = new RestStreamSettings
                    {
                        VideoStreamEnabled = secChannel.StreamsSettings[StreamTypes.ST_ALTERNATIVE].IsEnabled,
                        VideoFormat = secChannel.StreamsSettings[StreamTypes.ST_ALTERNATIVE].Parameters.StreamFormat,
                        VideoAdditionalParams = secChannel.StreamsSettings[StreamTypes.ST_ALTERNATIVE].Parameters.AdditionalParams,
                        RotationMode = secChannel.StreamsSettings[StreamTypes.ST_ALTERNATIVE].RotationMode,
                        Roles = secChannel.StreamsSettings[StreamTypes.ST_ALTERNATIVE].StreamRoles.ToList(),
                    },
                SecondAlternativeStreamSettings = new RestStreamSettings
                {
                    VideoStreamEnabled = secChannel.StreamsSettings[StreamTypes.ST_SECOND_ALTERNATIVE].IsEnabled,
                    VideoFormat = secChannel.StreamsSettings[StreamTypes.ST_SECOND_ALTERNATIVE].Parameters.StreamFormat,
                    VideoAdditionalParams = secChannel.StreamsSettings[StreamTypes.ST_SECOND_ALTERNATIVE].Parameters.AdditionalParams,
                    RotationMode = secChannel.StreamsSettings[StreamTypes.ST_SECOND_ALTERNATIVE].RotationMode,
                    Roles = secChannel.StreamsSettings[StreamTypes.ST_SECOND_ALTERNATIVE].StreamRoles.ToList(),
                },
                ThirdAlternativeStreamSettings = new RestStreamSettings
                {
                    VideoStreamEnabled = secChannel.StreamsSettings[StreamTypes.ST_THIRD_ALTERNATIVE].IsEnabled,
                    VideoFormat = secChannel.StreamsSettings[StreamTypes.ST_THIRD_ALTERNATIVE].Parameters.StreamFormat,
                    VideoAdditionalParams = secChannel.StreamsSettings[StreamTypes.ST_THIRD_ALTERNATIVE].Parameters.AdditionalParams,
                    RotationMode = secChannel.StreamsSettings[StreamTypes.ST_THIRD_ALTERNATIVE].RotationMode,
                    Roles = secChannel.StreamsSettings[StreamTypes.ST_THIRD_ALTERNATIVE].StreamRoles.ToList(),
                },
            };

        // AltVideoStreamEnabled, the main and alternative format, additional params and rotation
        // fields repeat values that are also inside StreamsSettings below. Code that changes how a
        // stream is mapped has to keep both places in agreement.
        RestConnectionSettings connectionSettings = new RestConnectionSettings()
        {
            Hostname = secChannel.Ip,
            IsSecureConnectionEnabled = secChannel.IsSecureConnectionEnabled,
            Login = secChannel.Login,
            Password = secChannel.Password,
            ModelId = secChannel.DevTypeId,
            AltVideoStreamEnabled = secChannel.StreamsSettings[StreamTypes.ST_ALTERNATIVE].IsEnabled,
            MainVideoStreamFormat = secChannel.StreamsSettings[StreamTypes.ST_MAIN].Parameters.StreamFormat,
            AltVideoStreamFormat = secChannel.StreamsSettings[StreamTypes.ST_ALTERNATIVE].Parameters.StreamFormat,
            SoundReceivingEnabled = secChannel.IsSoundOn,
            PtzEnabled = secChannel.IsPTZ,
            Ipv6Enabled = secChannel.IsIpv6Enabled,
            MultiChannelServerEnabled = secChannel.IsMultiChannelServer,
            MultiChannelServerChannelNum = secChannel.ChannelNum,
            IoProcessingEnabled = secChannel.IsIOProcessingOn,
            SoundTransmittingEnabled = secChannel.IsTransmitSoundOn,
            ExternalNetworkPorts = secChannel.ExternalNetworkPorts.Select(x =>
                    new RestExternalNetworkPortInfo()
                    {
                        DefaultPortValue = x.Key,
                        PortValue = x.Value.PortValue,
                        IsExternallyDefined = x.Value.IsExternallyDefined
                    }).ToList(),
            SoundVolume = secChannel.SoundVolume,
            MainVideoAdditionalParams = secChannel.StreamsSettings[StreamTypes.ST_MAIN].Parameters.AdditionalParams,
            AltVideoAdditionalParams = secChannel.StreamsSettings[StreamTypes.ST_ALTERNATIVE].Parameters.AdditionalParams,
            MainStreamRotationMode = secChannel.StreamsSettings[StreamTypes.ST_MAIN].RotationMode,
            AltStreamRotationMode = secChannel.StreamsSettings[StreamTypes.ST_ALTERNATIVE].RotationMode,
            DirectNetworkConnectionToCameraEnabled = !secChannel.IsProxyEnabled,
            GpuClientVideoDecodingEnabled = secChannel.IsUseDXVA,
            AlternativeVideoDecoderEnabled = secChannel.IsUseAlternativeDecoder,
            StreamsSettings = streamsSettings
        };
        return connectionSettings;
    }
}
