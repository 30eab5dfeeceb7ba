using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.ClientServer.RawProcessors.ArchiveExport;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// The export context of a client's request ("downloadarchivefile", "exportarchive"): the server's archive frames
	/// receivers, the channels' and servers' configuration, for the request's user (null: the server's own reading).
	/// </summary>
	public class ArchiveChannelContext : ExportContext
	{
		public ArchiveChannelContext(ArchiveFramesReceiverFabric framesReceiverFabric, IChannelsConfigReader channelsConfigReader,
			IMultiServerConfigReader multiServerConfigReader, User user) : base(framesReceiverFabric, user)
		{
			ChannelsConfigReader = channelsConfigReader;
			MultiServerConfigReader = multiServerConfigReader;
		}

		public IChannelsConfigReader ChannelsConfigReader { get; }

		public IMultiServerConfigReader MultiServerConfigReader { get; }
	}
}
