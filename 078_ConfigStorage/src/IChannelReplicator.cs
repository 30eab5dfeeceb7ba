using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Replicates one channel's archive from the server that records it (ChannelReplicator; the replication
/// service gives one per channel): frames come as NewFrame from the start time on, until the archive ends
/// (replication completed) or the connection to that server is lost.
/// </summary>
internal interface IChannelReplicator
{
	event Action<RawFrameWrapper> NewFrame;

	void AddConnectionLostHandler(Action handler);

	void RemoveConnectionLostHandler(Action handler);

	void AddReplicationCompletedHandler(Action handler);

	void RemoveReplicationCompletedHandler(Action handler);

	double FrameIntervalSeconds();

	double ReplicationTimeoutMs();

	void StartReplication(DateTime startTime);

	void Stop();
}
