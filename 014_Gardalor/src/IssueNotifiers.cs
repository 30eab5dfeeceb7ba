using System;
using Gardalor.Archiving;
using Gardalor.Config;

/// <summary>
/// A notifier of the server's self-diagnostics, as the server makes them on its start and registers them as shared
/// services (IssueNotifierFactory). Nothing in this source reads them back or calls a member of them: the
/// self-diagnostics layer that would is not part of it, so a notifier holds nothing.
/// </summary>
public class IssueNotifier
{
}

/// <summary>
/// Makes the server's issue notifiers (ServerHost.CreateIssue*). What the target and the device notifiers'
/// configuration readers would be watched for no file tells, so they are taken and not kept.
/// </summary>
public static class IssueNotifierFactory
{
	public static IssueNotifier CreateIssueTracker() { return new IssueNotifier(); }
	public static IssueNotifier CreateIssueRecorder() { return new IssueNotifier(); }
	public static IssueNotifier CreateIssueMonitor() { return new IssueNotifier(); }
	public static IssueNotifier CreateIssueObserver() { return new IssueNotifier(); }

	public static IssueNotifier CreateIssueTrackerFor(NotificationTarget target)
	{
		return new IssueNotifier();
	}

	public static IssueNotifier CreateServerDeviceUnauthorizedIssueNotifier(IChannelsConfigReader channelsReader, ICommonConfigReader commonReader, ConfigWatcher watcher)
	{
		return new IssueNotifier();
	}

	public static IssueNotifier CreateServerDeviceLostConnectionIssueNotifier(IChannelsConfigReader channelsReader, ICommonConfigReader commonReader, ConfigWatcher watcher)
	{
		return new IssueNotifier();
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
