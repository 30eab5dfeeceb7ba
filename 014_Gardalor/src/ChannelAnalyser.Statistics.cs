using System.Threading;

/// <summary>
/// The server's frame counts over all channels, as its statistics log reports them every second: frames received
/// from the cameras (TotalFrames), frames let go before reaching the channel's subscribers, a dependent frame with
/// nothing to depend on (TotalEvents), and frames handed to the subscribers' queues (ReadFrameCounter).
/// </summary>
internal partial class ChannelAnalyser
{
	private static int _receivedFrameCount;
	private static int _droppedFrameCount;
	private static int _queuedFrameCount;

	public static int TotalFrames
	{
		get { return Volatile.Read(ref _receivedFrameCount); }
	}

	public static int TotalEvents
	{
		get { return Volatile.Read(ref _droppedFrameCount); }
	}

	public static int ReadFrameCounter()
	{
		return Volatile.Read(ref _queuedFrameCount);
	}

	internal static void CountReceivedFrame()
	{
		Interlocked.Increment(ref _receivedFrameCount);
	}

	internal static void CountDroppedFrame()
	{
		Interlocked.Increment(ref _droppedFrameCount);
	}

	internal static void CountQueuedFrame()
	{
		Interlocked.Increment(ref _queuedFrameCount);
	}
}
