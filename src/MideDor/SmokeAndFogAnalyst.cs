/*
 * Simulates a built-in smoke and fog detector. Once the playback loop starts, it sends a
 * parameterless detection event through the base class every second. It does not open or release
 * any source.
 */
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
	internal class SmokeAndFogAnalyst : CameraStreamBase
	{
		public SmokeAndFogAnalyst(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams) { }

		/// <summary>
		/// Returns success at once, since generated events need no connection to be established.
		/// </summary>
		protected override bool OpenStream(CancellationToken cancellationToken)
		{
			return true;
		}

		protected override void ClearSources()
		{
		} 


		protected override void PlaybackLoop(CancellationToken cancellationToken)
		{
			// Runs until cancellation is requested or isRunning turns true; each pass sends one
			// event and then blocks this thread for a second, so about one event per second goes
			// out.
			while (!isRunning && !cancellationToken.IsCancellationRequested)
			{
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInSmokeAndFogDetectionEvent());
				System.Threading.Thread.Sleep(1000);
			}
		}
	}
}
