/*
 * Pairs two synchronous decoders, one for AudioAndPanorama and one for VideoAndRecord streams.
 * Each is registered under one shared subscriber id requesting RawBitmap, and the FrameDecoder it
 * returns is exposed through the base properties. Video and sound frames are routed to their
 * decoder and decoded during the enqueue call. Disposal runs once, releasing both frame decoders
 * before their SyncDecoders, and the finalizer falls back to it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Gardalor.Util.Logging;

public class SyncDecodingCluster :
	FrameDecoderBase2,
	IDisposable,
	IAudioDecoder
{
	private readonly SyncDecoder _soundDecoder;

	private readonly FrameDecoder _videoFrameDecoder;

	private readonly SyncDecoder _videoDecoder;

	private readonly FrameDecoder _soundFrameDecoder;

	private volatile bool _disposed;

	/// <summary>
	/// The same id is used for both registrations.
	/// </summary>
	private readonly Guid _subscriberId = Guid.NewGuid();

	public SyncDecodingCluster(IDecoderFactory decodersFactory, IChannelsConfigReader channelsConfigReader, bool forceUseAltVideoDecoder = false)
	{
		_soundDecoder = new SyncDecoder(decodersFactory, channelsConfigReader, ChannelStreamTypes.AudioAndPanorama);

		_soundFrameDecoder =
			_soundDecoder.GetStatistics(new IFrameSubscriber(
				_subscriberId, VideoRequiredTypes.RawBitmap, 1));

		_videoDecoder = new SyncDecoder(decodersFactory, channelsConfigReader, ChannelStreamTypes.VideoAndRecord);

		// ForceUseAltVideoDecoder is applied only to the video registration.
		_videoFrameDecoder =
			_videoDecoder.GetStatistics(new IFrameSubscriber(_subscriberId,
				VideoRequiredTypes.RawBitmap, 1)
				{SubscriberParams = {ForceUseAltVideoDecoder = forceUseAltVideoDecoder}});
	}

	[SuppressMessage("NDepend.CodeQualityDE.Design", "ND1801:FinalizeMethodShouldCallClearOnParentClass")]
	[SuppressMessage("NDepend.CodeQualityDE.Design", "ND1800:FinalizeMethodShouldCallSuppressFinalizeOnClass")]
	~SyncDecodingCluster()
	{
		try
		{
			Dispose();
		}
		catch (Exception ex)
		{
			ErrorLogger.LogException(ex, "Error in SyncDecodingCluster destructor");
		}
	}

	public void Dispose()
	{
		if (!_disposed)
		{
			// The flag is set before any release, so a later call from code or from the finalizer
			// does nothing.
			_disposed = true;

			_soundFrameDecoder.Dispose();
			_videoFrameDecoder.Dispose();
			_soundDecoder.Dispose();
			_videoDecoder.Dispose();
			// After an explicit Dispose the finalizer no longer needs to run.
			GC.SuppressFinalize(this);
		}
	}

	protected override FrameDecoder VideoFrameDecoder
	{
		get { return _videoFrameDecoder; }
	}

	protected override FrameDecoder SoundFrameDecoder
	{
		get { return _soundFrameDecoder; }
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	protected override void EnqueueVideoFrame(FrameRef fr)
	{
		_videoDecoder.EnqueueFrame(fr);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	protected override void EnqueueSoundFrame(FrameRef fr)
	{
		_soundDecoder.EnqueueFrame(fr);
	}
}
