using System;
using Gardalor.Archiving;
using Gardalor.Config;

/// <summary>
/// A notifier of the server's self-diagnostics, as the server makes them on its start and registers them as shared
/// services (IssueNotifierFactory). Nothing in this source reads them back: the self-diagnostics layer that would
/// is not part of it, so a notifier only records what it watches.
/// </summary>
public class IssueNotifier
{
}

/// <summary>
/// Makes the server's issue notifiers (ServerHost.CreateIssue*): the plain ones, one for a notification target, and
/// the two that watch the channels' devices (unauthorized, lost connection) over the configuration readers.
/// </summary>
public static class IssueNotifierFactory
{
	private sealed class TargetIssueNotifier : IssueNotifier
	{
		public NotificationTarget Target;
	}

	private sealed class DeviceIssueNotifier : IssueNotifier
	{
		public IChannelsConfigReader ChannelsReader;
		public ICommonConfigReader CommonReader;
		public ConfigWatcher Watcher;
	}

	public static IssueNotifier CreateIssueTracker() { return new IssueNotifier(); }
	public static IssueNotifier CreateIssueRecorder() { return new IssueNotifier(); }
	public static IssueNotifier CreateIssueMonitor() { return new IssueNotifier(); }
	public static IssueNotifier CreateIssueObserver() { return new IssueNotifier(); }

	public static IssueNotifier CreateIssueTrackerFor(NotificationTarget target)
	{
		return new TargetIssueNotifier { Target = target };
	}

	public static IssueNotifier CreateServerDeviceUnauthorizedIssueNotifier(IChannelsConfigReader channelsReader, ICommonConfigReader commonReader, ConfigWatcher watcher)
	{
		return new DeviceIssueNotifier { ChannelsReader = channelsReader, CommonReader = commonReader, Watcher = watcher };
	}

	public static IssueNotifier CreateServerDeviceLostConnectionIssueNotifier(IChannelsConfigReader channelsReader, ICommonConfigReader commonReader, ConfigWatcher watcher)
	{
		return new DeviceIssueNotifier { ChannelsReader = channelsReader, CommonReader = commonReader, Watcher = watcher };
	}
}

/// <summary>
/// Tells who listens that a channel (or, on the server's start, the server itself under its id) is gone from the
/// server's event system (ServerHost.NotifyChannelRemoved).
/// </summary>
public static class ChannelCleaner
{
	public static event Action<Guid> ChannelRemoved;

	public static void NotifyChannelRemoved(Guid channelId)
	{
		var handler = ChannelRemoved;
		if (handler != null)
			handler(channelId);
	}
}
