/*
 * Connects a camera media stream and passes each video chunk to a decoder, whose decoded frames go
 * to PushFrame. OpenStream starts camera motion detection when enabled, then creates a video-only
 * or video-and-audio VdgStreamReceiver from the sound flag and connects it. PlaybackLoop, which
 * needs the MediaStream that only OpenStream sets, builds the decoder and starts receiving right
 * away, with no data submitted first. Motion chunks become masks only when detection is enabled
 * and started, and ClearSources cancels the receiver.
 */
using System;
using Basic.Utils.Network;
using Basic.Data;
using System.Threading;



using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using System.Windows;

public abstract class MotionAudioStreamBase : CameraStreamBase
	{
		private VideoStreamDecoder frameSource;
		protected VdgStreamReceiver MediaStream;
		protected ExtendedFrameHeader frameHeader;
		protected MotionDetector2 MotionDetection;
		private bool isMotionDetectionStarted;

		/// <summary>
		/// A single PlainVideoCodec instance is reused for every video chunk submitted.
		/// </summary>
		private readonly VideoCodec2 chunkSettings = new PlainVideoCodec();

		public MotionAudioStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
		}

		protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
		{
			if (conParams.IsCamMDEnabled)
			{
				MotionDetection = new MotionDetector2(credentials,
					ipAddress, port, OnMotionDetected, OnNoMotionDetected);

				// OnMotionData checks this result, so masks are applied only after detection has
				// actually started.
				isMotionDetectionStarted = MotionDetection.EnableMotionDetection();
			}

			if (conParams.IsSoundOn)
			{
				MediaStream = new VdgStreamReceiver(credentials,
					ipAddress, port, auxiliaryLabel, conParams.IsNarrow, MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType.VideoAndAudio, new byte[] { 4});
			}
			else
			{
				MediaStream = new VdgStreamReceiver(credentials,
					ipAddress, port, auxiliaryLabel, conParams.IsNarrow, MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType.VideoOnly, new byte[] { 4});
			}
			return MediaStream.Connect();
		}

		protected override void ClearSources()
		{
			try
			{
				if (MediaStream != null)
				{
					// MediaStream is set to null on both paths, so a Cancel that throws still
					// leaves no stale receiver, and the exception is rethrown.
					MediaStream.Cancel();
					MediaStream = null;
				}
			}
			catch (System.Exception)
			{
				MediaStream = null;
				throw;
			}
		}

		protected override void PlaybackLoop(System.Threading.CancellationToken cancellationToken)
		{
			frameSource = new VideoStreamDecoder(memoryManager);
			// The handler is attached before receiving starts, so frames from the first chunks
			// reach PushFrame.
			frameSource.FrameReceived += PushFrame;
			MediaStream.StartReceiving(OnVideoData, OnAudioData, OnAuxData, OnMotionData, cancellationToken);
		}

		private void OnVideoData(byte[] chunk)
		{
			// Each chunk is submitted whole, in the order the receiver delivers it.
			frameSource.Submit(chunk, true, chunkSettings);	
		}

		private void OnAudioData(byte[] chunk)
		{
		}

		private void OnAuxData(byte[] chunk)
		{
		}

		private void OnMotionData(byte[] chunk)
		{
			if (!conParams.IsCamMDEnabled || !isMotionDetectionStarted)
				return;
			// The header spans the full chunk, from offset 0 to chunk.Length.
			MotionDetection.ApplyMotionMask(new ShortHeader(chunk, 0, chunk.Length));
		}
    }
