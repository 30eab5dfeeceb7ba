/*
 * Applies a REST archive-settings request to a channel, field by field. Only fields present
 * (non-null) in the request overwrite the channel's values, so a partial request leaves the rest
 * unchanged. Values are validated or clamped after assignment, against the channel's resulting
 * state. CheckDeviceArchive runs last and uses the injected ArchiveSupportChecker to reconcile the
 * device-archive options with whether the channel's device type supports an archive.
 */
using Gardalor.Config;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Rest.Exceptions;

internal class ArchiveSettingsModifier : ISecChannelModifier
{
    private readonly ArchiveSupportChecker _deviceArchiveHelper;

    public ArchiveSettingsModifier(ArchiveSupportChecker deviceArchiveHelper)
    {
        _deviceArchiveHelper = deviceArchiveHelper;
    }

    /// <summary>
    /// When isStreamSettingsSpecified is true, the request's archive stream type is ignored.
    /// </summary>
    public void ModifySecChannel(SecChannel secChannel, RestArchiveSettings settings, bool isStreamSettingsSpecified)
    {
        if (settings.ArchivingDisabled != null)
            secChannel.ArchiveEnabled = !settings.ArchivingDisabled.Value;

        if (settings.ArchivingMode != null)
            secChannel.ArchiveMode = settings.ArchivingMode.Value;

        if (!isStreamSettingsSpecified && settings.ArchivingVideoStreamType != null)
            secChannel.ArchiveStreamType = settings.ArchivingVideoStreamType.Value;

        // A negative deepness in either field throws RestParsingException; zero is accepted.
        if (settings.ArchivingMinDeepnessInDays != null)
        {
            var min = settings.ArchivingMinDeepnessInDays.Value;

            if (min < 0)
                throw new RestParsingException($"value of {nameof(settings.ArchivingMinDeepnessInDays)} ({min}) is smaller than 0");

            secChannel.ArchiveMinDeepnessInDays = min;
        }

        if (settings.ArchivingMaxDeepnessInDays != null)
        {
            var max = settings.ArchivingMaxDeepnessInDays.Value;

            if (max < 0)
                throw new RestParsingException($"value of {nameof(settings.ArchivingMaxDeepnessInDays)} ({max}) is smaller than 0");

            secChannel.ArchiveMaxDeepnessInDays = max;
        }

        // The order check uses the channel's values after assignment, so a request carrying only a
        // max is compared with the min already stored. A max of 0 is never checked. With a min of
        // 30, a max of 10 throws, while a max of 40 or 0 passes.
        if (settings.ArchivingMinDeepnessInDays != null || settings.ArchivingMaxDeepnessInDays != null)
        {
            if (secChannel.ArchiveMaxDeepnessInDays > 0 && secChannel.ArchiveMaxDeepnessInDays < secChannel.ArchiveMinDeepnessInDays)
                throw new RestParsingException($"value of {nameof(settings.ArchivingMaxDeepnessInDays)} is smaller than value of {nameof(settings.ArchivingMinDeepnessInDays)}");
        }

        if (settings.ArchivingSoundDisabled != null)
            secChannel.IsSoundRecOn = !settings.ArchivingSoundDisabled.Value;

        if (settings.PreMotionDetectionRecSecs != null)
            secChannel.ArcPreMDRecTime = settings.PreMotionDetectionRecSecs.Value;

        // Pre- and post-motion times are clamped into their RecordingLimits ranges on every call,
        // even when the request does not set them, so a stored value outside a range is moved to
        // its nearest bound.
        if (secChannel.ArcPreMDRecTime < RecordingLimits.MinPreMotionRecSecs)
            secChannel.ArcPreMDRecTime = RecordingLimits.MinPreMotionRecSecs;

        if (secChannel.ArcPreMDRecTime > RecordingLimits.MaxPreMotionRecSecs)
            secChannel.ArcPreMDRecTime = RecordingLimits.MaxPreMotionRecSecs;

        if (settings.PostMotionDetectionRecSecs != null)
            secChannel.ArcPostMDRecTime = settings.PostMotionDetectionRecSecs.Value;

        if (secChannel.ArcPostMDRecTime < RecordingLimits.MinPostMotionRecSecs)
            secChannel.ArcPostMDRecTime = RecordingLimits.MinPostMotionRecSecs;

        if (secChannel.ArcPostMDRecTime > RecordingLimits.MaxPostMotionRecSecs)
            secChannel.ArcPostMDRecTime = RecordingLimits.MaxPostMotionRecSecs;

        if (settings.LimitRecordFpsAndOnlyIndepFramesEnabled != null)
            secChannel.ArcRecTempEnabled = settings.LimitRecordFpsAndOnlyIndepFramesEnabled.Value;

        if (settings.LimitedRecordFps != null)
            secChannel.ArcRecTemp = settings.LimitedRecordFps.Value;

        // The limited frame rate is only raised to the minimum; no upper bound is applied here.
        if (secChannel.ArcRecTemp < RecordingLimits.MinRecordFps)
            secChannel.ArcRecTemp = RecordingLimits.MinRecordFps;

        if (settings.DeviceArchiveEnabled != null)
            secChannel.IsUseDeviceArchive = settings.DeviceArchiveEnabled.Value;

        if (settings.DeviceArchiveAutoSynchronizationEnabled != null)
            secChannel.DeviceArchiveSynchronization = settings.DeviceArchiveAutoSynchronizationEnabled.Value;

        // Runs after the device-archive fields are assigned so it sees the request's values.
        CheckDeviceArchive(secChannel, settings);
    }

    /// <summary>
    /// For a device type without archive support, a request to enable the device archive throws,
    /// and auto-synchronization is switched off whatever the request says. For a supported type
    /// nothing changes.
    /// </summary>
    private void CheckDeviceArchive(SecChannel secChannel, RestArchiveSettings settings)
    {
        if (!_deviceArchiveHelper.ArchiveIsSupported(secChannel.DevTypeId))
        {
            if (settings.DeviceArchiveEnabled != null && settings.DeviceArchiveEnabled.Value == true)
                throw new RestParsingException($"value of {nameof(settings.DeviceArchiveEnabled)} is incorrect");

            if (secChannel.DeviceArchiveSynchronization)
                secChannel.DeviceArchiveSynchronization = false;
        }
    }
}
