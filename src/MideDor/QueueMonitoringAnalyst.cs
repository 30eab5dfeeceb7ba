/*
 * Simulates built-in queue monitoring by sending two queue level events once per second until the
 * loop stops: green with 1, then yellow with 2. Opening and clearing do nothing, as there is no
 * real source behind these events.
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
	internal class QueueMonitoringAnalyst : CameraStreamBase
	{
		public QueueMonitoringAnalyst(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams) { }

		protected override bool OpenStream(CancellationToken cancellationToken)
		{
			return true;
		}

		protected override void ClearSources()
		{
		} 


		/// <summary>
		/// Exits when cancellation is requested or isRunning becomes true; because the check comes
		/// only after the Sleep, stopping can lag by up to one second.
		/// </summary>
		protected override void PlaybackLoop(CancellationToken cancellationToken)
		{
			while (!isRunning && !cancellationToken.IsCancellationRequested)
			{
				// Both events go out back to back with no pause, so a consumer receives the pair
				// together each second rather than spread over it.
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInQueueEvent(QueueLevelType.GreenColor, 1));
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInQueueEvent(QueueLevelType.YellowColor, 2));
				System.Threading.Thread.Sleep(1000);
			}
		}
	}
}
