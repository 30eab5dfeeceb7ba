/*
 * Simulates built-in licence plate recognition by sending three fixed plate reads in rotation,
 * three seconds apart, through the base class's analyst event path. PlaybackLoop supplies the
 * plate, direction, country and index values. SendPlateEvent stamps each read with the current UTC
 * time and sends it on.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Common;
using Basic.Common.Logging;
using Basic.Device.Analysts.PlateRecognition;
using Basic.Device.Analysts.QueueMonitoring;
using Basic.Device.Analysts.Tampering;
using Basic.Device.Analysts.SmokeAndFogDetection;
using Basic.Device.Analysts.AreaPeopleCounting;
using Basic.Device.Analysts.ThermalAlarm;
using System.Windows;
using System.Drawing.Imaging;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding.Commands;
using Gardalor.CommonCenter.Structures;
using Gardalor.CommonCenter.Structures.Objects;
using Gardalor.RealTimeFrameProviding.Rtfp;
using Basic.Common.Configuration;
using Basic.Common.Communication;
using Basic.EventServices.Commands.ServicesEventServices;
using System.ServiceModel;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using Gardalor.CommonCenter.Structures.Types;
using Newtonsoft.Json;
using Gardalor.CommonCon.FaceRecognition;

using Macroscop = MacroscopSDK;

namespace MideDor
{
	internal class PlateRecognitionAnalyst : CameraStreamBase
	{
		public PlateRecognitionAnalyst(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams) { }

		protected override bool OpenStream(CancellationToken cancellationToken)
		{
			return true;
		}

		protected override void ClearSources()
		{
		} 


		protected override void PlaybackLoop(CancellationToken cancellationToken)
		{

			// Loaded once and shared by all three plate events, so every read carries the same
			// image bytes.
			byte[] plateImage = TestImages.PlateImage;
			// A full rotation takes about nine seconds; cancellation or isRunning is checked only
			// at its start, so stopping can lag by up to that long.
			while (!isRunning && !cancellationToken.IsCancellationRequested)
			{
				SendPlateEvent("A111AA77", plateImage, "forward", "RUS", 1);
				System.Threading.Thread.Sleep(3000);
				SendPlateEvent("B222BB88", plateImage, "backward", "TUR", 2);
				System.Threading.Thread.Sleep(3000);
				SendPlateEvent("C333CC99", plateImage, "unknown", "NON", 3);
				System.Threading.Thread.Sleep(3000);
			}
		}

		/// <summary>
		/// Uses the time of sending as the event time; index is passed through unchanged, 1 to 3
		/// from the loop.
		/// </summary>
		private void SendPlateEvent(string plateNumber, byte[] image, string direction, string country, int index)

		{
			var time = DateTime.UtcNow;

			var plateEvent = new CameraBuiltInPlateRecognitionEvent(plateNumber, direction, image, country, index, time);

			base.SendCameraBuiltInAnalystEvent(plateEvent);

		}



	}
}
