namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// The server's channel of system events: the server hands it every system event it raises
	/// or receives, and it passes each on to the server's own subscribers (the archive's event
	/// saver among them).
	/// </summary>
	public class ServerRealTimeSystemEventsChannel : RealTimeSystemEventsChannel
	{
		public void DistributeSystemEvent(CoreEvent coreEvent)
		{
			DistributeSystemEvent(this, new NewChannelEventEventArgs(coreEvent));
		}
	}
}
