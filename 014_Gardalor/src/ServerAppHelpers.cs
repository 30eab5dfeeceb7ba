using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>Ends the server's process with the exit code given (the service manager sees it).</summary>
internal static class ProcessExitHelper
{
	internal static void Exit(int exitCode)
	{
		Environment.Exit(exitCode);
	}
}

/// <summary>
/// Whether an interval in milliseconds has run out since a TickCount mark: the server's periodic
/// steps wake often and act only when this says their interval is over.
/// </summary>
internal static class ChanceHelper
{
	internal static bool IsHit(int seed, double chance)
	{
		return TimeoutChecks.IsTimedOut(seed, chance);
	}
}

internal static class CoreEventExtension
{
	/// <summary>A system event is one filed under no channel (CoreEvent.SystemEventId).</summary>
	internal static bool IsSystemEvent(this CoreEvent coreEvent)
	{
		return coreEvent.ChannelId == CoreEvent.SystemEventId;
	}
}

/// <summary>The server's system messages: to the console of a console run and to its main log.</summary>
internal static class SysOutputFacade
{
	internal static void WriteSysMessage(string message)
	{
		Console.WriteLine(message);
		LoggerFactory.GetLogger().LogInfo(message);
	}
}
