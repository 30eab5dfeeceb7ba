/*
 * Simulates line-crossing detections without opening a stream. For each of three objects, it sends
 * a pair of events, one with true and then one with false, on a vertical line. The loop repeats
 * until cancellation or isRunning.
 */
using System.ServiceModel;
using System.Threading;
using System.Windows;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Device.Analysts.Events;
using Basic.Net;

	public class TrackingAnalystStream : CameraStreamBase
	{
		public TrackingAnalystStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
		{
		}
		protected override bool OpenStream(CancellationToken token)
		{
			return true;
		}
		protected override void ClearSources()
		{
		}
		protected override void PlaybackLoop(CancellationToken token)
		{
			while (!isRunning && !token.IsCancellationRequested)
			{
				// Each call blocks for about 6 seconds, so with the final sleep one pass takes
				// about 23 seconds.
				SendLineCrossing(1, 250);
				SendLineCrossing(2, 500);
				SendLineCrossing(3, 750);
				Thread.Sleep(5000);
			}
		}
		private void SendLineCrossing(int objectId, int x)
		{
			// The line runs from (x, 250) to (x, 750); the true and false events for the same
			// object id are sent 3 seconds apart.
			var lineEvent = new CameraLineCrossingDetectionEvent(x, 250, x, 750, objectId, true);
			base.SendCameraBuiltInAnalystEvent(lineEvent);
			Thread.Sleep(3000);
			lineEvent = new CameraLineCrossingDetectionEvent(x, 250, x, 750, objectId, false);
			base.SendCameraBuiltInAnalystEvent(lineEvent);
			Thread.Sleep(3000);
		}
	}
