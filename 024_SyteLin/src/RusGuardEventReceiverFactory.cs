/*
 * Keeps one shared RusGuard client and one event receiver for the process, guarded by a single
 * lock. GetReceiver reuses them while the settings passed in equal the last ones. When the
 * settings differ, it tears both down and builds fresh ones from the new settings.
 */
using System;
using Gardalor;
using MiteNo;

internal static class RusGuardEventReceiverFactory
{

	private static RusGuardGeneralSettings currentSettings;

	private static RusGuardEventReceiver receiver;

	private static RusGuardClient client;

	private static readonly object syncRoot = new object();
	

	public static RusGuardEventReceiver GetReceiver(RusGuardGeneralSettings settings, IMcLogger logger)
	{
		lock (RusGuardEventReceiverFactory.syncRoot)
		{
			// On the first call (no stored settings), or when Equals reports the settings have
			// changed, it builds a new receiver and remembers these settings; equal settings
			// return the cached receiver.
			if (RusGuardEventReceiverFactory.currentSettings == null || !RusGuardEventReceiverFactory.currentSettings.Equals(settings))
			{
				RusGuardEventReceiver created = RusGuardEventReceiverFactory.CreateReceiver(settings, logger);
				RusGuardEventReceiverFactory.currentSettings = settings;
				return created;
			}
			if (RusGuardEventReceiverFactory.receiver != null)
			{
				return RusGuardEventReceiverFactory.receiver;
			}
			return RusGuardEventReceiverFactory.CreateReceiver(settings, logger);
		}
	}

	private static RusGuardEventReceiver CreateReceiver(RusGuardGeneralSettings settings, IMcLogger logger)
	{
		// The old receiver is disposed before its client, so its session is disconnected while the
		// client still exists.
		if (RusGuardEventReceiverFactory.receiver != null)
		{
			RusGuardEventReceiverFactory.receiver.Dispose();
			RusGuardEventReceiverFactory.receiver = null;
		}
		if (RusGuardEventReceiverFactory.client != null)
		{
			RusGuardEventReceiverFactory.client.Dispose();
			RusGuardEventReceiverFactory.client = null;
		}
		RusGuardEventReceiverFactory.client = RusGuardClient.CreateClient(settings);
		RusGuardEventReceiverFactory.receiver = new RusGuardEventReceiver(RusGuardEventReceiverFactory.client, logger);
		return RusGuardEventReceiverFactory.receiver;
	}
}
