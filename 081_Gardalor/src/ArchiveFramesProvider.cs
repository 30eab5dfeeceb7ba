/*
 * Turns archive playback of one channel into a stream of frames on a caller's queue. The
 * constructor builds an ArchivePlayer from the params, subscribes to its frame event and starts
 * playback right away, so the object is live as soon as it exists. Each frame event puts a copy of
 * the frame on the queue and latches EndOfArchive once the archive end is reported. Dispose stops
 * and releases the player.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

/// <summary>
/// Провайдер архивируемых  кадров.
/// </summary>
public class ArchiveFramesProvider : IDisposable, FrameSourceBase
{
	private IArchivePlayer _archivePlayer;

	private bool _endOfArchive;

	private readonly ArchiveFramesProviderParams _providerParams;

	private readonly IQueueWriter<FrameRef> _queue;

	public IFramesProviderParams GetProviderParams()
	{
		return this._providerParams;
	}

	public ArchiveFramesProvider(ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
		ArchiveFramesProviderParams framesProviderParams, IQueueWriter<FrameRef> queue, bool canSkipFrames = true)
	{
		this._providerParams = framesProviderParams;
		this._queue = queue;
		this._archivePlayer = new ArchivePlayer(archiveFramesReceiverFabric, framesProviderParams.GetChannelId(), framesProviderParams.CurrentUser, null, false);
		// Subscribed before Play so that frames delivered as soon as playback starts reach the
		// handler.
		this._archivePlayer.SubscribeFrameReceived(new System.Action<System.Guid, ArchiveFrameEventArgs2>(this.OnArchiveFrame));
		// Decoded frames are requested for reverse play or for speeds above 4: forward at 8 gives
		// true, and forward at 2 gives false.
		bool needDecodedFrames = !framesProviderParams.IsForward || framesProviderParams.ArchiveSpeed > 4;
		bool needAccurateArchiveSeek = framesProviderParams.ArchiveSpeed > 10;
        int direction = AddressFormatter.Forward;

        this._archivePlayer.Play(framesProviderParams.IsForward, framesProviderParams.ArchiveSpeed, canSkipFrames, framesProviderParams.IsSoundOn, direction, framesProviderParams.EarliestArchiveStartTime, needDecodedFrames, needAccurateArchiveSeek, false, framesProviderParams.SearchType);
	}

	public void Dispose()
	{
		try
		{
			this._archivePlayer.Stop();
			this._archivePlayer.Dispose();
			this._archivePlayer = null;
		}
		catch (System.Exception ex)
		{
			LoggerFactory.LogErrorWithMessage(ex, "ArchiveFramesProvider->Dispose");
		}
	}

	public bool EndOfArchive
	{
		get { return this._endOfArchive; }
	}

	private void OnFrameReceived(ArchiveFrameEventArgs2 args)
	{
		try
		{
			// Once set, the flag is never cleared.
			if (args.ArchiveEndTime.HasValue)
			{
				this._endOfArchive = true;
			}
			if (args.frame != null)
			{
				this._queue.Enqueue(args.frame.GetCopy());
			}
		}
		catch (System.Exception ex)
		{
			// Exceptions are logged and not rethrown, so the player's event callback is never
			// interrupted by a queue failure.
			LoggerFactory.LogErrorWithMessage(ex, "Exception in receiving frames from archive");
		}
	}

	private void OnArchiveFrame(System.Guid playerId, ArchiveFrameEventArgs2 args)
	{
		this.OnFrameReceived(args);
	}
}
