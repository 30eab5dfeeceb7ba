/*
 * Maps a SecChannel's archive fields one-to-one into RestArchiveSettings, in the read direction
 * only. Two flags are stored as "enabled" and exposed as "disabled": ArchivingDisabled is the
 * negation of ArchiveEnabled, and ArchivingSoundDisabled is the negation of IsSoundRecOn.
 */
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;

public class ArchiveSettingsConverter
{
	public RestArchiveSettings ToRestArchiveSettings(SecChannel secChannel)
	{
		var restArchiveSettings = new RestArchiveSettings
		{
			ArchivingDisabled = !secChannel.ArchiveEnabled,
			ArchivingMode = secChannel.ArchiveMode,
			ArchivingVideoStreamType = secChannel.ArchiveStreamType,
			ArchivingMinDeepnessInDays = secChannel.ArchiveMinDeepnessInDays,
			ArchivingMaxDeepnessInDays = secChannel.ArchiveMaxDeepnessInDays,
			ArchivingSoundDisabled = !secChannel.IsSoundRecOn,
			PreMotionDetectionRecSecs = secChannel.ArcPreMDRecTime,
			PostMotionDetectionRecSecs = secChannel.ArcPostMDRecTime,
			LimitRecordFpsAndOnlyIndepFramesEnabled = secChannel.ArcRecTempEnabled,
			LimitedRecordFps = secChannel.ArcRecTemp,
			DeviceArchiveEnabled = secChannel.IsUseDeviceArchive,
			DeviceArchiveAutoSynchronizationEnabled = secChannel.DeviceArchiveSynchronization
		};

		return restArchiveSettings;
	}
}
