/*
 * Feeds frames from a live camera channel into a caller's queue. The constructor looks up the
 * server's real-time channel and attaches the queue to the video stream of the chosen type. It
 * also attaches the queue to the sound stream when sound is on. Dispose detaches using the same
 * ids and the same flag.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

/// <summary>
/// Предоставляет кадры из канала реального времени.
/// </summary>
public class RealTimeChannelFramesProvider : FrameSourceBase, IDisposable
{
	private RealTimeCameraChannel _channel;

	private readonly Guid _videoQueueId;

	private readonly Guid _soundQueueId;

	private readonly LiveFramesProviderParams _providerParams;

	public IFramesProviderParams GetProviderParams()
	{
		return this._providerParams;
	}

	public RealTimeChannelFramesProvider(LiveFramesProviderParams framesProviderParams, IQueueWriter<FrameRef> queue)
	{
		// Separate ids let one queue be attached to both the video and sound streams and detached
		// from each separately.
		this._videoQueueId = Guid.NewGuid();
		this._soundQueueId = Guid.NewGuid();
		if (framesProviderParams == null)
		{
			throw new ArgumentNullException("framesProviderParams");
		}
		if (queue == null)
		{
			throw new ArgumentNullException("queue");
		}
		this._providerParams = framesProviderParams;
		this._channel = ServerContext.GetServerRealTimeCameraChannel(framesProviderParams.GetChannelId());
		this._channel.AttachFrameQueue(framesProviderParams.StreamType.ToVideoChannelStreamType(), this._videoQueueId, queue);
		if (framesProviderParams.IsSoundOn)
		{
			this._channel.AttachFrameQueue(framesProviderParams.StreamType.ToSoundChannelStreamType(), this._soundQueueId, queue);
		}
	}

	public void Dispose()
	{
		if (this._channel == null)
		{
			return;
		}
		try
		{
				this._channel.DetachFrameQueue(this._providerParams.StreamType.ToVideoChannelStreamType(), this._videoQueueId);
				if (this._providerParams.IsSoundOn)
				{
					this._channel.DetachFrameQueue(this._providerParams.StreamType.ToSoundChannelStreamType(), this._soundQueueId);
				}
			// Clearing the channel makes later Dispose calls return early. If a detach throws, the
			// channel stays set and the error is only logged.
			this._channel = null;
		}
		catch (System.Exception ex)
		{
			LoggerFactory.LogErrorWithMessage(ex, "ArchiveFramesProvider->Dispose");
		}
	}
}
