/*
 * Reads buffers from an MJPEG stream in a loop until cancellation. Each buffer that starts with
 * the JPEG start-of-image marker FF D8 is wrapped as a raw MJPEG frame and handed to the base
 * class.
 */
using System.Threading;
using Gardalor.Frames.Video;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using Gardalor.Frames;
using Basic.Device.Analysts.LeftAndRemovedObjects;
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;

namespace CameraStreaming     {
	public abstract class MjpegStreamReceiver :  fgXLKGkuN6g4523CaLlR
	{
		public MjpegStreamReceiver(ConnectionParameters connection, SubStreamParameters ssc) : base(connection, ssc)
		{
		}

		protected override void PlaybackLoop(CancellationToken token)
		{
			var parser = new  MjpegFrameReader(vickuDpAwT0);

			while (!token.IsCancellationRequested)
			{
				var data = parser.XZ55CGK02Dw();

				// A null from the reader ends playback with a SubStreamException, so a dead stream
				// is not polled forever.
				if (data == null)
				{
					throw new Basic.Device.CameraService.SubStreamException("Parser returned an empty array.");
				}

				ProcessFrameData(data);
			}
		}


		private void ProcessFrameData(byte[] data)
		{
			if (data == null || data.Length == 0)
			{
				return;
			}

			// Buffers that do not begin with FF D8 are dropped without any error.
			if (data[0] == 0xFF && data[1] == 0xD8)
			{
				var frame = new RawMJPEGFrame();
				FrameDispatcher.s42lbP7iX2x((Gardalor.Frames.RawFrame) frame);
				((Gardalor.Frames.RawFrame) frame).UndecodedRefData = ReferenceDataBuilder.iQN57y6mZe2(data);
				base.kYtlIEAgvVr(frame);
			}
		}
	}
}
