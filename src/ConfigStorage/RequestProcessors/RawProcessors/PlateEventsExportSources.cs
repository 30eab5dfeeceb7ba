using Gardalor;
using Gardalor.Archiving;

namespace ConfigStorage.RequestProcessors.RawProcessors
{
	/// <summary>The archive whose events the plate events' export reads (PlateEventsExportProcessor): the server's events reader.</summary>
	public class ArchiveSource
	{
		public IArchiveEventsReader GetEventsReader()
		{
			return ConfigBridge.ArchiveEventsReader;
		}
	}

	/// <summary>The running server's state, as the plate events' export checks it (PlateEventsExportProcessor).</summary>
	public class ServerStateSource
	{
		public ServerStates GetState()
		{
			return ServerContext.GetState();
		}
	}
}
