/*
 * Simulates a plate recognition analyst that opens no stream. It sends three fixed plates in turn,
 * 3 seconds apart, each with a different direction, country code and object id, until cancellation
 * or isRunning.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Device.Analysts.Events;
using Basic.Net;

	internal class PlateRecognitionAnalystStream : CameraStreamBase
	{
		public PlateRecognitionAnalystStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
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
			// All three plate events carry this same image payload.
			var image = FrameKinds.MockMjpegPayload;
			while (!isRunning && !token.IsCancellationRequested)
			{
				// One pass through the three plates takes about 9 seconds.
				SendPlate("A111AA77", image, "forward", "RUS", 1);
				Thread.Sleep(3000);
				SendPlate("B222BB88", image, "backward", "TUR", 2);
				Thread.Sleep(3000);
				SendPlate("C333CC99", image, "unknown", "NON", 3);
				Thread.Sleep(3000);
			}
		}
		private void SendPlate(string plate, byte[] image, string direction, string country, int objectId)
		{
			// Each event is stamped with the UTC time it is sent.
			var time = DateTime.UtcNow;
			var plateEvent = new CameraBuiltInPlateRecognitionEvent(plate, direction, image, country, objectId, time);
			base.SendCameraBuiltInAnalystEvent(plateEvent);
		}
	}
