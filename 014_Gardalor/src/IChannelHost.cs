using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The server as the host of its live channels and of its saved state.
/// </summary>
public interface IChannelHost
{
	RealTimeCameraChannel GetServerRealTimeCameraChannel(Guid channelId);

	/// <summary>
	/// Looks for the channel only among the first num live channels, less the disabled and reserved ones.
	/// </summary>
	RealTimeCameraChannel GetServerRealTimeCameraChannel(Guid channelId, int num);

	IEnumerable<RealTimeCameraChannel> GetServerRealtimeCameraChannels();

	ServerStateSaveable GetServerState(ServerStateAccess access);

	void FlushState();

	ServerStates GetState();

	IArchiveContext GetArchiveContext();
}

/// <summary>
/// A part of the server that errors are reported for (ClientNotifier.ReportError).
/// </summary>
public interface IChannelComponent
{
}
