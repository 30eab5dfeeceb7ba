using System;
using Basic.Utils.Network;
using Basic.Utils.Diagnostics;
using Basic.Utils.FrameProvider;
using Basic.Data;
using Basic.Utils.Objects;
using Basic.Data.Serializers;
using Basic.Utils.Web;
using Basic.Control;
using Basic.Utils.Cryptography;
using System.Threading;

using Basic.Utils.Bindings;


using Gardalor.RealTimeFrameProviding;
using Basic.Data.PoolAccessors;
using Gardalor.Frames.Video;
using System.Windows;

/// <summary>
/// Base session for streams whose video goes to a frame source, with optional camera motion
/// detection. Audio and auxiliary data are received but dropped.
/// </summary>
public abstract class MotionAudioStreamBase : FrameProviderBase7
	{
		private VideoFrameSource frameSource;
		protected VdgStreamReceiver MediaStream;
		protected ExtendedFrameHeader frameHeader;
		protected MotionDetector2 MotionDetection;
		private bool isMotionDetectionStarted;

		private readonly CameraSettings chunkSettings = new ChunkBuffer();

		public MotionAudioStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
		}

		protected override bool StartStreams(System.Threading.CancellationToken cancellationToken)
		{
			// Motion detection starts before the media connection, so its result is known when
			// motion data arrives.
			if (conParams.IsCamMDEnabled)
			{
				MotionDetection = new MotionDetector2(Credentials2,
					host, port, OnMotionDetected, OnMotionStopped);

				isMotionDetectionStarted = MotionDetection.Start();
			}

			if (conParams.IsSoundOn)
			{
				MediaStream = new VdgStreamReceiver(Credentials2,
					host, port, ContentBase, conParams.IsNarrow, MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoAndAudio, new byte[] { 4});
			}
			else
			{
				MediaStream = new VdgStreamReceiver(Credentials2,
					host, port, ContentBase, conParams.IsNarrow, MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoOnly, new byte[] { 4});
			}
			// The result of Connect is the result of the start, whether or not motion detection
			// started.
			return MediaStream.Connect();
		}

		protected override void StopStreams()
		{
			try
			{
				if (MediaStream != null)
				{
					MediaStream.Disconnect();
					MediaStream = null;
				}
			}
			catch (System.Exception)
			{
				MediaStream = null;
				// The stream reference is cleared even when Disconnect throws, so a later stop
				// does not call it again, but the error still reaches the caller.
				throw;
			}
		}

		protected override void SubscribeToStreams(System.Threading.CancellationToken cancellationToken)
		{
			// A new frame source is built on every subscribe, and the handler is attached before
			// receiving starts, so no early frame is lost.
			frameSource = new VideoFrameSource(ReferencedBytesFactory);
			frameSource.FrameReady += OnFrameReceived;
			MediaStream.StartReceiving(OnVideoData, OnAudioData, OnAuxData, OnMotionData, cancellationToken);
		}

		private void OnVideoData(ByteDataChunk chunk)
		{
			frameSource.AddData(chunk, true, chunkSettings);	
		}

		private void OnAudioData(ByteDataChunk chunk)
		{
		}

		private void OnAuxData(ByteDataChunk chunk)
		{
		}

		private void OnMotionData(ByteDataChunk chunk)
		{
			// Motion chunks are ignored unless detection is enabled and it started, since
			// MotionDetection is null or idle otherwise.
			if (!conParams.IsCamMDEnabled || !isMotionDetectionStarted)
				return;
			MotionDetection.ApplyMotionMask(new ShortHeader(chunk.Buffer, chunk.BeginOffset, chunk.Length));
		}
    }
