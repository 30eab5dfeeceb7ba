using System;
using System.Collections.Generic;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// Gives the live channels a server or client holds, by channel id.
	/// </summary>
	public interface IRtChannelsProvider
	{
		bool IsRealTimeCameraChannelExist(Guid channelId);

		RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId);

		IEnumerable<RealTimeCameraChannel> GetAllRealTimeCameraChannels();
	}

	/// <summary>
	/// Adds, starts, stops and removes the live channels by channel id.
	/// </summary>
	public interface IRtChannelsController
	{
		void AddRtChannel(Guid channelId);

		void StartRtChannel(Guid channelId);

		void StopRtChannel(Guid channelId);

		void RemoveRtChannel(Guid channelId);

		void RemoveAllRtChannels();

		/// <summary>A live channel was started (opened), by id.</summary>
		event Action<Guid> RtChannelStarted;

		/// <summary>A live channel was removed, by id.</summary>
		event Action<Guid> RtChannelRemoved;
	}
}
