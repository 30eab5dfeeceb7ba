using System;

namespace Gardalor.Config
{
	public static class ReplicationServerExtensions
	{
		/// <summary>Whether the configuration makes the server with this id a replication server (false for an unknown id).</summary>
		public static bool IsReplicationServer(this CommonConfig config, Guid serverId)
		{
			var server = config.GetServer(serverId);
			return server != null && server.IsReplicationServer;
		}
	}
}
