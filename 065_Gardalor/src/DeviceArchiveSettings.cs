using Gardalor.Config;

/// <summary>
/// A channel's device archive settings as the client's archive sources read them (065's ArchiveSourceProvider).
/// </summary>
internal static class DeviceArchiveSettings
{
	/// <summary>Whether the channel's device archive is synchronized (SecChannel.DeviceArchiveSynchronization).</summary>
	public static bool DeviceArchiveSynchronizationEnabled(SecChannel channel)
	{
		return channel != null && channel.DeviceArchiveSynchronization;
	}
}
