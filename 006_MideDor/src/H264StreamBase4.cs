/*
 * Opens a camera media stream and feeds its video into a decoder whose decoded frames go to
 * PushFrame. OpenStream optionally starts camera motion detection, then builds a VdgStreamReceiver
 * for video only or video and audio, depending on the sound flag, and connects it. PlaybackLoop
 * needs the MediaStream that only OpenStream assigns; it creates the decoder and submits two fixed
 * byte sequences before it starts receiving. Received motion chunks reach the detector only when
 * detection is enabled and started, and ClearSources cancels and drops the receiver.
 */
using System;
using Basic.Utils.Network;
using Basic.Data;
using System.Threading;



using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using System.Windows;

public abstract class H264StreamBase4 : CameraStreamBase
	{
		private VideoStreamDecoder frameSource;
		protected VdgStreamReceiver MediaStream;

		protected byte[] startCode;
		protected MotionDetector2 MotionDetection;
		private bool isMotionDetectionStarted;

		/// <summary>
		/// One codec instance is reused for every Submit call, both the two fixed sequences and
		/// each received chunk.
		/// </summary>
		private readonly VideoCodec2 sinkSettings = new RawVideoCodec();

		public H264StreamBase4(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
			startCode = new byte[] { 0, 0, 1};
		}

		protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
		{
			if(conParams.IsCamMDEnabled)
			{
				MotionDetection = new MotionDetector2(credentials,
					ipAddress, port, OnMotionDetected, OnNoMotionDetected);

				// Records whether enabling succeeded; OnMotionData checks this flag, so a detector
				// that failed to start never gets masks.
				isMotionDetectionStarted = MotionDetection.EnableMotionDetection();
			}

			if (conParams.IsSoundOn)
			{
				MediaStream = new VdgStreamReceiver(credentials,
					ipAddress, port, auxiliaryLabel, conParams.IsNarrow, MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType.VideoAndAudio, new byte[] {1,3,2});
			}
			else
			{
				MediaStream = new VdgStreamReceiver(credentials,
					ipAddress, port, auxiliaryLabel, conParams.IsNarrow, MideDor.DevCon.Caldabex.Models.Caldabex_xxx.Video.VdgStreamType.VideoOnly, new byte[] { 1, 3, 2 });
			}
			// The connect result becomes the open result, so a failed connection reports the
			// stream as not opened.
			return MediaStream.Connect();
		}

		protected override void ClearSources()
		{
			try
			{
				if (MediaStream != null)
				{
					// The field is cleared on success and on failure, so a Cancel that throws
					// leaves no stale receiver; the exception still propagates.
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
			// Subscribed before any Submit so frames decoded from the very first data reach
			// PushFrame.
			frameSource.FrameReceived += PushFrame;
			byte[] bytrsCountryQMI = new byte[] { 0x00, 0x00, 0x01, 0xb0, 0x01 };
			byte[] bytrsUserDataQMI = new byte[] { 0x00, 0x00, 0x01, 0xb5, 0x09 };
			// Both sequences go in before StartReceiving, so the decoder has them ahead of any
			// stream bytes.
			frameSource.Submit(bytrsCountryQMI, 0, bytrsCountryQMI.Length, true, sinkSettings);
			frameSource.Submit(bytrsUserDataQMI, 0, bytrsUserDataQMI.Length, true, sinkSettings);
			MediaStream.StartReceiving(OnVideoData, OnAudioData, OnAuxData, OnMotionData, cancellationToken);
		}

		private void OnVideoData(byte[] chunk)
		{
			frameSource.Submit(chunk, true, sinkSettings);	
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
			// The header covers the whole chunk, from offset 0 to its full length.
			MotionDetection.ApplyMotionMask(new ShortHeader(chunk, 0, chunk.Length));
		}
    }
