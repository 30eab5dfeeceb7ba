using System.Collections.Generic;

namespace Gardalor.Config
{
	/// <summary>
	/// The channels this server reserves for other servers: all of them, those changed since the last
	/// synchronisation with the cluster, and the list held before the last configuration change.
	/// </summary>
	public interface IServerReserving
	{
		IEnumerable<IChannelDescription> AllReservedChannels { get; }

		IEnumerable<IChannelDescription> ChangedReservedChannels { get; }

		IEnumerable<IChannelDescription> AllReservedChannelsOld { get; }

		/// <summary>Whether the server is reserving channels of other servers now.</summary>
		bool IsReservedModeActived { get; }
	}
}
