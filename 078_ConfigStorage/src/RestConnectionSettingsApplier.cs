/*
 * Applies a REST connection-settings request to a SecChannel in two passes. The first pass writes
 * every value the request supplies onto the channel and leaves the channel's existing values in
 * place for fields left null. The second pass checks the result against the device model's
 * capabilities, which come from ArchiveSupportChecker. When a request explicitly enables a feature
 * the model lacks, the check throws; otherwise it quietly switches that feature off on the
 * channel. The checks read the channel after it has been modified, so the write pass must come
 * first, and any exception is raised after earlier writes are already on the channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using Gardalor.RealTimeFrameProviding;
using ConfigStorage.Rest.Configure.Exceptions;

/// <summary>
/// Stateless apart from the injected checker, so one instance can serve many channels; every
/// model-dependent decision is delegated to that checker, keyed by secChannel.DevTypeId.
/// </summary>
internal class RestConnectionSettingsApplier : ISettingsApplier
{
    /// <summary>
    /// Answers the per-model capability questions: brand name, stream and format support, sound,
    /// IO, PTZ, secure connection, video server, channel numbering and external ports.
    /// </summary>
    private readonly ArchiveSupportChecker _archiveSupportChecker;

    public RestConnectionSettingsApplier(ArchiveSupportChecker archiveSupportChecker)
    {
        _archiveSupportChecker = archiveSupportChecker;
    }

    /// <summary>
    /// Entry point: values are written first and then validated, so validation sees request values
    /// merged with whatever the channel already held.
    /// </summary>
    public void ModifySecChannel(SecChannel secChannel, RestConnectionSettings setings)
    {
        ModifyFieldsValues(secChannel, setings);
        CheckFieldsValues(secChannel, setings);
    }

    private void ModifyFieldsValues(SecChannel secChannel, RestConnectionSettings settings)
    {
        // A null hostname keeps the current Ip, but a supplied blank one such as "   " is rejected
        // rather than ignored.
        string hostname = settings.Hostname;
        if (hostname != null)
        {
            if (string.IsNullOrWhiteSpace(hostname))
            {
                throw new RestParsingException($"value of {"hostname"} is empty");
            }

            secChannel.Ip = hostname;
        }

        // Unlike hostname, login and password get no emptiness check: any non-null value replaces
        // the stored one.
        if (settings.Login != null)
        {
            secChannel.Login = settings.Login;
        }

        if (settings.Password != null)
        {
            secChannel.Password = settings.Password;
        }

        // ModelId is mandatory on every call, so there is no keep-current case. Guid.Empty throws
        // here, after hostname, login and password have already been written.
        Guid model = settings.ModelId;
        if (model == Guid.Empty)
        {
            throw new RestParsingException($"value of {"modelId"} is empty");
        }

        secChannel.DevTypeId = model;

        // Each nullable flag below follows the same rule: a value with HasValue overwrites the
        // channel, and null leaves the channel's setting unchanged.
        if (settings.SoundReceivingEnabled.HasValue)
        {
            secChannel.IsSoundOn = settings.SoundReceivingEnabled.Value;
        }

        if (settings.PtzEnabled.HasValue)
        {
            secChannel.IsPTZ = settings.PtzEnabled.Value;
        }

        if (settings.Ipv6Enabled.HasValue)
        {
            secChannel.IsIpv6Enabled = settings.Ipv6Enabled.Value;
        }

        if (settings.MultiChannelServerEnabled.HasValue)
        {
            secChannel.IsMultiChannelServer = settings.MultiChannelServerEnabled.Value;
        }

        if (settings.MultiChannelServerChannelNum.HasValue)
        {
            secChannel.ChannelNum = settings.MultiChannelServerChannelNum.Value;
        }

        if (settings.IoProcessingEnabled.HasValue)
        {
            secChannel.IsIOProcessingOn = settings.IoProcessingEnabled.Value;
        }

        if (settings.SoundTransmittingEnabled.HasValue)
        {
            secChannel.IsTransmitSoundOn = settings.SoundTransmittingEnabled.Value;
        }

        // Ports and stream settings are applied between the flag groups; none of the later
        // assignments depend on them.
        ModifyNetworPortsValues(secChannel, settings);

        ModifyStreamsSettingsValues(secChannel, settings);

        if (settings.SoundVolume.HasValue)
        {
            secChannel.SoundVolume = settings.SoundVolume.Value;
        }

        // The flag is inverted on the way in: DirectNetworkConnectionToCameraEnabled = true stores
        // IsProxyEnabled = false, and false stores true.
        if (settings.DirectNetworkConnectionToCameraEnabled.HasValue)
        {
            secChannel.IsProxyEnabled = !settings.DirectNetworkConnectionToCameraEnabled.Value;
        }

        if (settings.GpuClientVideoDecodingEnabled.HasValue)
        {
            secChannel.IsUseDXVA = settings.GpuClientVideoDecodingEnabled.Value;
        }

        if (settings.AlternativeVideoDecoderEnabled.HasValue)
        {
            secChannel.IsUseAlternativeDecoder = settings.AlternativeVideoDecoderEnabled.Value;
        }

        if (settings.IsSecureConnectionEnabled.HasValue)
        {
            secChannel.IsSecureConnectionEnabled = settings.IsSecureConnectionEnabled.Value;
        }
    }

    /// <summary>
    /// A null list keeps the channel's current port map, while an empty list produces an empty
    /// dictionary and so clears it.
    /// </summary>
    private void ModifyNetworPortsValues(SecChannel secChannel, RestConnectionSettings setings)
    {
        List<RestExternalNetworkPortInfo> externalNetworkPorts = setings.ExternalNetworkPorts;
        if (externalNetworkPorts != null)
        {
            // Each requested external port value must be unique, and so must each default port
            // value, since the map is keyed by DefaultPortValue. For example, two entries with
            // PortValue 554 are rejected.
            if (externalNetworkPorts.Select(rest => rest.PortValue).Distinct().Count() != externalNetworkPorts.Count
                || externalNetworkPorts.Select(rest => rest.DefaultPortValue).Distinct().Count() != externalNetworkPorts.Count)
            {
                throw new RestParsingException($"field {"externalNetworkPortInfos"} has dublicate values");
            }

            // Replaces the whole map rather than merging entries. Each entry is keyed by its
            // DefaultPortValue and maps to the requested PortValue plus its IsExternallyDefined
            // flag.
            secChannel.ExternalNetworkPorts = externalNetworkPorts.ToDictionary(networkPortInfo => networkPortInfo.DefaultPortValue, info => new ExternalNetworkPortInfo(info.PortValue, info.IsExternallyDefined));
        }
    }

    /// <summary>
    /// Per stream property, the nested StreamsSettings value wins over the flat legacy field. Flat
    /// fallbacks exist only for Main and Sub; Sec and Third can be set only through the nested
    /// objects. For example, nested Alternative VideoStreamEnabled = false with
    /// AltVideoStreamEnabled = true leaves Sub disabled.
    /// </summary>
    private void ModifyStreamsSettingsValues(SecChannel secChannel, RestConnectionSettings settings)
    {
        RestStreamsSettings streamsSettings = settings.StreamsSettings;
        if (streamsSettings?.AlternativeStreamSettings?.VideoStreamEnabled != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sub].IsEnabled = streamsSettings.AlternativeStreamSettings.VideoStreamEnabled.Value;
        }
        else if (settings.AltVideoStreamEnabled.HasValue)
        {
            secChannel.StreamsSettings[StreamTypes.Sub].IsEnabled = settings.AltVideoStreamEnabled.Value;
        }

        if (streamsSettings?.SecondAlternativeStreamSettings?.VideoStreamEnabled != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sec].IsEnabled = streamsSettings.SecondAlternativeStreamSettings.VideoStreamEnabled.Value;
        }

        if (streamsSettings?.ThirdAlternativeStreamSettings?.VideoStreamEnabled != null)
        {
            secChannel.StreamsSettings[StreamTypes.Third].IsEnabled = streamsSettings.ThirdAlternativeStreamSettings.VideoStreamEnabled.Value;
        }

        if (streamsSettings?.MainStreamSettings?.VideoFormat != null)
        {
            secChannel.StreamsSettings[StreamTypes.Main].Parameters.StreamFormat = streamsSettings.MainStreamSettings.VideoFormat.Value;
        }
        else if (settings.MainVideoStreamFormat.HasValue)
        {
            secChannel.StreamsSettings[StreamTypes.Main].Parameters.StreamFormat = settings.MainVideoStreamFormat.Value;
        }

        if (streamsSettings?.AlternativeStreamSettings?.VideoFormat != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sub].Parameters.StreamFormat = streamsSettings.AlternativeStreamSettings.VideoFormat.Value;
        }
        else if (settings.AltVideoStreamFormat.HasValue)
        {
            secChannel.StreamsSettings[StreamTypes.Sub].Parameters.StreamFormat = settings.AltVideoStreamFormat.Value;
        }

        if (streamsSettings?.SecondAlternativeStreamSettings?.VideoFormat != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sec].Parameters.StreamFormat = streamsSettings.SecondAlternativeStreamSettings.VideoFormat.Value;
        }

        if (streamsSettings?.ThirdAlternativeStreamSettings?.VideoFormat != null)
        {
            secChannel.StreamsSettings[StreamTypes.Third].Parameters.StreamFormat = streamsSettings.ThirdAlternativeStreamSettings.VideoFormat.Value;
        }

        // AdditionalParams takes the request's reference directly, with the same nested-over-flat
        // precedence as the formats above.
        if (streamsSettings?.MainStreamSettings?.VideoAdditionalParams != null)
        {
            secChannel.StreamsSettings[StreamTypes.Main].Parameters.AdditionalParams = streamsSettings.MainStreamSettings.VideoAdditionalParams;
        }
        else if (settings.MainVideoAdditionalParams != null)
        {
            secChannel.StreamsSettings[StreamTypes.Main].Parameters.AdditionalParams = settings.MainVideoAdditionalParams;
        }

        if (streamsSettings?.AlternativeStreamSettings?.VideoAdditionalParams != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sub].Parameters.AdditionalParams = streamsSettings.AlternativeStreamSettings.VideoAdditionalParams;
        }
        else if (settings.AltVideoAdditionalParams != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sub].Parameters.AdditionalParams = settings.AltVideoAdditionalParams;
        }

        if (streamsSettings?.SecondAlternativeStreamSettings?.VideoAdditionalParams != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sec].Parameters.AdditionalParams = streamsSettings.SecondAlternativeStreamSettings.VideoAdditionalParams;
        }

        if (streamsSettings?.ThirdAlternativeStreamSettings?.VideoAdditionalParams != null)
        {
            secChannel.StreamsSettings[StreamTypes.Third].Parameters.AdditionalParams = streamsSettings.ThirdAlternativeStreamSettings.VideoAdditionalParams;
        }

        if (streamsSettings?.MainStreamSettings?.RotationMode != null)
        {
            secChannel.StreamsSettings[StreamTypes.Main].RotationMode = streamsSettings.MainStreamSettings.RotationMode.Value;
        }
        else if (settings.MainStreamRotationMode.HasValue)
        {
            secChannel.StreamsSettings[StreamTypes.Main].RotationMode = settings.MainStreamRotationMode.Value;
        }

        if (streamsSettings?.AlternativeStreamSettings?.RotationMode != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sub].RotationMode = streamsSettings.AlternativeStreamSettings.RotationMode.Value;
        }
        else if (settings.AltStreamRotationMode.HasValue)
        {
            secChannel.StreamsSettings[StreamTypes.Sub].RotationMode = settings.AltStreamRotationMode.Value;
        }

        if (streamsSettings?.SecondAlternativeStreamSettings?.RotationMode != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sec].RotationMode = streamsSettings.SecondAlternativeStreamSettings.RotationMode.Value;
        }

        if (streamsSettings?.ThirdAlternativeStreamSettings?.RotationMode != null)
        {
            secChannel.StreamsSettings[StreamTypes.Third].RotationMode = streamsSettings.ThirdAlternativeStreamSettings.RotationMode.Value;
        }

        // A non-null role list replaces the stream's roles completely, so an empty list removes
        // every role from that stream; null leaves the roles untouched.
        if (streamsSettings?.MainStreamSettings?.Roles != null)
        {
            secChannel.StreamsSettings[StreamTypes.Main].StreamRoles.Clear();
            streamsSettings.MainStreamSettings.Roles.ForEach(x => secChannel.StreamsSettings[StreamTypes.Main].StreamRoles.Add(x));
        }

        if (streamsSettings?.AlternativeStreamSettings?.Roles != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sub].StreamRoles.Clear();
            streamsSettings.AlternativeStreamSettings.Roles.ForEach(x => secChannel.StreamsSettings[StreamTypes.Sub].StreamRoles.Add(x));
        }

        if (streamsSettings?.SecondAlternativeStreamSettings?.Roles != null)
        {
            secChannel.StreamsSettings[StreamTypes.Sec].StreamRoles.Clear();
            streamsSettings.SecondAlternativeStreamSettings.Roles.ForEach(x => secChannel.StreamsSettings[StreamTypes.Sec].StreamRoles.Add(x));
        }

        if (streamsSettings?.ThirdAlternativeStreamSettings?.Roles != null)
        {
            secChannel.StreamsSettings[StreamTypes.Third].StreamRoles.Clear();
            streamsSettings.ThirdAlternativeStreamSettings.Roles.ForEach(x => secChannel.StreamsSettings[StreamTypes.Third].StreamRoles.Add(x));
        }
    }

    /// <summary>
    /// An empty or null brand name for DevTypeId means the model is not recognised, and the request
    /// is rejected before any capability checks run.
    /// </summary>
    private void CheckFieldsValues(SecChannel secChannel, RestConnectionSettings settings)
    {
        if (string.IsNullOrEmpty(_archiveSupportChecker.GetDeviceBrandName(secChannel.DevTypeId)))
        {
            throw new RestParsingException($"value of {nameof(settings.ModelId)} ({settings.ModelId}) is incorrect");
        }

        CheckStreamsSupport(secChannel, settings);
        CheckMultiChannelServerValues(secChannel, settings);
        CheckNetworkPortsValues(secChannel, settings);
        CheckPtzValues(secChannel, settings);
        CheckIoAndSoundValues(secChannel, settings);
        CheckVideoStreamFormatsValues(secChannel, settings);

        CheckDxvaAndAlternativeDecoder(secChannel, settings);

        CheckSecureConnectionValues(secChannel, settings);

        // Roles are checked last, once every other check has finished adjusting the channel.
        CheckStreamsRoles(secChannel, settings);
    }

    private void CheckStreamsSupport(SecChannel secChannel, RestConnectionSettings settings)
    {
        // Uses the same precedence as the write pass, so the value checked is the value that was
        // actually applied.
        var altVideoStreamEnabled = settings.StreamsSettings?.AlternativeStreamSettings?.VideoStreamEnabled ?? settings.AltVideoStreamEnabled;
        // Chooses the property name for the error message. Because nameof yields only the last
        // identifier, the text reads "VideoStreamEnabled" when the flat field is absent and
        // "AltVideoStreamEnabled" otherwise.
        string altValueName = !settings.AltVideoStreamEnabled.HasValue ? nameof(settings.StreamsSettings.AlternativeStreamSettings.VideoStreamEnabled) : nameof(settings.AltVideoStreamEnabled);
        CheckStreamSupport(StreamTypes.Sub, secChannel, altVideoStreamEnabled, altValueName);

        CheckStreamSupport(StreamTypes.Sec, secChannel, settings.StreamsSettings?.SecondAlternativeStreamSettings?.VideoStreamEnabled, nameof(settings.StreamsSettings.SecondAlternativeStreamSettings.VideoStreamEnabled));

        CheckStreamSupport(StreamTypes.Third, secChannel, settings.StreamsSettings?.ThirdAlternativeStreamSettings?.VideoStreamEnabled, nameof(settings.StreamsSettings.ThirdAlternativeStreamSettings.VideoStreamEnabled));
    }

    /// <summary>
    /// Three outcomes: a supported stream is left as it is; an unsupported stream explicitly
    /// requested as enabled throws; and an unsupported stream that is merely stored as enabled is
    /// quietly disabled. For example, a model without a third stream and a request that omits it
    /// leaves Third disabled without an error.
    /// </summary>
    private void CheckStreamSupport(StreamTypes streamType, SecChannel secChannel, bool? isVideoStreamEnabled, string valueName)
    {
        if (_archiveSupportChecker.IsStreamSupported(secChannel.DevTypeId, streamType))
        {
            return;
        }

        if (isVideoStreamEnabled == true)
        {
            throw new RestParsingException($"value of {valueName} is incorrect, alt stream is not supported");
        }

        if (secChannel.StreamsSettings[streamType].IsEnabled)
        {
            secChannel.StreamsSettings[streamType].IsEnabled = false;
        }
    }

    /// <summary>
    /// Each stream's effective requested format is resolved with the same nested-over-flat
    /// precedence as the write pass. Sec and Third have no flat fallback.
    /// </summary>
    private void CheckVideoStreamFormatsValues(SecChannel secChannel, RestConnectionSettings settings)
    {
        var mainVideoFormat = settings.StreamsSettings?.MainStreamSettings?.VideoFormat ?? settings.MainVideoStreamFormat;
        var altVideoFormat = settings.StreamsSettings?.AlternativeStreamSettings?.VideoFormat ?? settings.AltVideoStreamFormat;
        var secondAltVideoFormat = settings.StreamsSettings?.SecondAlternativeStreamSettings?.VideoFormat;
        var thirdAltVideoFormat = settings.StreamsSettings?.ThirdAlternativeStreamSettings?.VideoFormat;
        string mainValueName = !settings.MainVideoStreamFormat.HasValue ? nameof(settings.StreamsSettings.MainStreamSettings.VideoFormat) : nameof(settings.MainVideoStreamFormat);
        string altValueName = !settings.AltVideoStreamFormat.HasValue ? nameof(settings.StreamsSettings.AlternativeStreamSettings.VideoFormat) : nameof(settings.AltVideoStreamFormat);

        CheckVideoStreamFormatsValue(StreamTypes.Main, secChannel, mainVideoFormat, mainValueName);
        CheckVideoStreamFormatsValue(StreamTypes.Sub, secChannel, altVideoFormat, altValueName);
        CheckVideoStreamFormatsValue(StreamTypes.Sec, secChannel, secondAltVideoFormat, nameof(settings.StreamsSettings.SecondAlternativeStreamSettings.VideoFormat));
        CheckVideoStreamFormatsValue(StreamTypes.Third, secChannel, thirdAltVideoFormat, nameof(settings.StreamsSettings.ThirdAlternativeStreamSettings.VideoFormat));
    }

    private void CheckVideoStreamFormatsValue(StreamTypes streamType, SecChannel secChannel, VideoStreamFormats? videoStreamFormat, string valueName)
    {
        // An empty list means the model offers no formats for this stream type.
        List<VideoStreamFormats> supportedFormats = _archiveSupportChecker.GetVideoStreamFormats(secChannel.DevTypeId, streamType);

        // An explicit format must appear in the supported list. With an empty list, any explicit
        // format fails this check and throws.
        if (videoStreamFormat.HasValue && !supportedFormats.Contains(videoStreamFormat.Value))
        {
            throw new RestParsingException($"value of {valueName} is incorrect. This format is not supported");
        }

        // Even without a request value, the stored format is corrected. It stays if supported;
        // otherwise it becomes H264 when offered, else the first listed format. An empty list
        // resets it to None.
        if (supportedFormats.Any())
        {
            if (supportedFormats.Contains(secChannel.StreamsSettings[streamType].Parameters.StreamFormat))
            {
                return;
            }

            secChannel.StreamsSettings[streamType].Parameters.StreamFormat = supportedFormats.Contains(VideoStreamFormats.H264) ? VideoStreamFormats.H264 : supportedFormats.First();
        }
        else
        {
            secChannel.StreamsSettings[streamType].Parameters.StreamFormat = VideoStreamFormats.None;
        }
    }

    /// <summary>
    /// Sound receiving, sound transmitting and IO each follow the same pattern: explicit true on an
    /// unsupporting model throws, and otherwise the channel flag is forced off, including a true
    /// value stored earlier.
    /// </summary>
    private void CheckIoAndSoundValues(SecChannel secChannel, RestConnectionSettings setings)
    {
        if (!_archiveSupportChecker.SoundIsSupported(secChannel.DevTypeId))
        {
            if (setings.SoundReceivingEnabled == true)
            {
                throw new RestParsingException($"value of {nameof(setings.SoundReceivingEnabled)} is incorrect");
            }

            secChannel.IsSoundOn = false;
        }

        if (!_archiveSupportChecker.OutputSoundIsSupported(secChannel.DevTypeId))
        {
            if (setings.SoundTransmittingEnabled == true)
            {
                throw new RestParsingException($"value of {nameof(setings.SoundTransmittingEnabled)} is incorrect");
            }

            secChannel.IsTransmitSoundOn = false;
        }

        if (!_archiveSupportChecker.IoIsSupported(secChannel.DevTypeId))
        {
            if (setings.IoProcessingEnabled == true)
            {
                throw new RestParsingException($"value of {nameof(setings.IoProcessingEnabled)} is incorrect");
            }

            secChannel.IsIOProcessingOn = false;
        }

        // The volume was already written during the modify pass, so this check runs afterwards.
        // The range is inclusive: 0 and 100 pass, while -1 and 101 throw.
        int? soundVolume = setings.SoundVolume;
        if (soundVolume.HasValue)
        {
            if (soundVolume.Value < 0 || soundVolume.Value > 100)
            {
                throw new RestParsingException($"value of {nameof(soundVolume)} ({soundVolume}) should be from 0 to 100");
            }
        }
    }

    /// <summary>
    /// Explicitly enabling PTZ on a model without PTZ throws; otherwise a stored IsPTZ is cleared.
    /// </summary>
    private void CheckPtzValues(SecChannel secChannel, RestConnectionSettings setings)
    {
        if (!_archiveSupportChecker.PtzIsSupported(secChannel.DevTypeId))
        {
            if (setings.PtzEnabled == true)
            {
                throw new RestParsingException($"value of {nameof(setings.PtzEnabled)} is incorrect");
            }

            if (secChannel.IsPTZ)
            {
                secChannel.IsPTZ = false;
            }
        }
    }

    /// <summary>
    /// ModifyFieldsValues has already thrown for Guid.Empty, so on this path the condition holds.
    /// The port map written earlier is then replaced by the checker's result for the model,
    /// computed from a source that wraps this channel.
    /// </summary>
    private void CheckNetworkPortsValues(SecChannel secChannel, RestConnectionSettings setings)
    {
        if (setings.ModelId != Guid.Empty)
        {
            var portSource = new SecChannelPortSource(secChannel);
            secChannel.ExternalNetworkPorts = _archiveSupportChecker.GetExternalNetworkPorts(secChannel.DevTypeId, portSource);
        }
    }

    /// <summary>
    /// Same pattern as the other capability checks: a supported model returns at once, an explicit
    /// true on an unsupporting model throws, and a stored true is cleared.
    /// </summary>
    private void CheckSecureConnectionValues(SecChannel secChannel, RestConnectionSettings settings)
    {
        if (_archiveSupportChecker.IsSecureConnectionSupported(secChannel.DevTypeId))
        {
            return;
        }

        if (settings.IsSecureConnectionEnabled == true)
        {
            throw new RestParsingException($"value of {nameof(settings.IsSecureConnectionEnabled)} is incorrect");
        }

        if (secChannel.IsSecureConnectionEnabled)
        {
            secChannel.IsSecureConnectionEnabled = false;
        }
    }

    /// <summary>
    /// Only video-server models may be multi-channel servers; for other models an explicit true
    /// throws and a stored true is cleared.
    /// </summary>
    private void CheckMultiChannelServerValues(SecChannel secChannel, RestConnectionSettings setings)
    {
        if (!_archiveSupportChecker.DeviceIsVideoServer(secChannel.DevTypeId))
        {
            if (setings.MultiChannelServerEnabled == true)
            {
                throw new RestParsingException($"value of {nameof(setings.MultiChannelServerEnabled)} is incorrect");
            }

            if (secChannel.IsMultiChannelServer)
            {
                secChannel.IsMultiChannelServer = false;
            }
        }

        // Applies whatever the multi-channel flag is: for models whose channels start from one, a
        // ChannelNum of 0 or below becomes 1.
        if (_archiveSupportChecker.IsServerStartChannelFromOne(secChannel.DevTypeId) && secChannel.ChannelNum < 1)
        {
            secChannel.ChannelNum = 1;
        }
    }

    /// <summary>
    /// Works on the channel's merged state, so null counts as off and a stored true for one decoder
    /// plus a requested true for the other still conflicts. Both on throws
    /// RestConfigurationBrokenException.
    /// </summary>
    private void CheckDxvaAndAlternativeDecoder(SecChannel secChannel, RestConnectionSettings setings)
    {
        bool isUseDxva = secChannel.IsUseDXVA ?? false;
        bool isUseAlternativeDecoder = secChannel.IsUseAlternativeDecoder ?? false;
        if (!(isUseDxva && isUseAlternativeDecoder))
        {
            return;
        }

        throw new RestConfigurationBrokenException($"{nameof(setings.GpuClientVideoDecodingEnabled)} and {nameof(setings.AlternativeVideoDecoderEnabled)} cant be enabled at the same time");
    }

    /// <summary>
    /// Counts roles across every entry in StreamsSettings, enabled or not. Live and Archive must
    /// each sit on exactly one stream, while Recognition and ExportToCloudArchive need at least
    /// one. For example, Live on both Main and Sub gives a count of 2 and throws.
    /// </summary>
    private void CheckStreamsRoles(SecChannel secChannel, RestConnectionSettings settings)
    {
        int liveStreamsCount = secChannel.StreamsSettings.Count(x => x.Value.StreamRoles.Contains(CameraStreamRole.Live));
        if (liveStreamsCount == 0 || liveStreamsCount > 1)
        {
            throw new RestConfigurationBrokenException($"One stream for the {CameraStreamRole.Live} must be specified");
        }

        int archiveStreamsCount = secChannel.StreamsSettings.Count(x => x.Value.StreamRoles.Contains(CameraStreamRole.Archive));
        if (archiveStreamsCount == 0 || archiveStreamsCount > 1)
        {
            throw new RestConfigurationBrokenException($"One stream for the {CameraStreamRole.Archive} must be specified");
        }

        if (secChannel.StreamsSettings.Count(x => x.Value.StreamRoles.Contains(CameraStreamRole.Recognition)) == 0)
        {
            throw new RestConfigurationBrokenException($"At least one stream for the {CameraStreamRole.Recognition} must be specified");
        }

        if (secChannel.StreamsSettings.Count(x => x.Value.StreamRoles.Contains(CameraStreamRole.ExportToCloudArchive)) == 0)
        {
            throw new RestConfigurationBrokenException($"At least one stream for the {CameraStreamRole.ExportToCloudArchive} must be specified");
        }
    }
}
