/*
 * Simulates a camera's built-in area people counting analytics, with no real stream to open or
 * release. Each pass of the playback loop sends counter, presence and first-pass alarms with the
 * value 1, one second apart, through the base class's analyst event path. It then sends a counter
 * update carrying a running count, an alternating presence flag and a fixed four-point shape.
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
using System.Drawing;
using System.Collections.Generic;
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
	internal class AreaPeopleCountingAnalyst : CameraStreamBase
	{
		public AreaPeopleCountingAnalyst(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams) { }

		/// <summary>
		/// Reports success without connecting to anything, because every event is generated locally
		/// in PlaybackLoop.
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
			// Grows by one per pass, so updates report 0, 1, 2 and so on, while isPresenceAlarm
			// flips each pass, giving false, true, false.
			int counter = 0;
			bool isPresenceAlarm = false;

			// Corners with coordinates between 0 and 1, listed in order around the shape; the same
			// list instance goes into every update event.
			List<PointF> points = new List<PointF>() {
					new PointF(0.1f, 0.1f),
					new PointF(0.8f, 0.2f),
					new PointF(0.85f, 0.85f),
					new PointF(0.15f, 0.9f)
			};
			// Repeats until cancellation is requested or the base's isRunning flag becomes true; a
			// pass takes about three seconds, and the condition is checked only between passes.
			while (!cancellationToken.IsCancellationRequested && !isRunning)
			{
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInAreaPeopleCountingAlarmEvent(1, AreaPeopleCountingAlarmType.CounterAlarm));
				System.Threading.Thread.Sleep(1000);
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInAreaPeopleCountingAlarmEvent(1, AreaPeopleCountingAlarmType.PresenceAlarm));
				System.Threading.Thread.Sleep(1000);
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInAreaPeopleCountingAlarmEvent(1, AreaPeopleCountingAlarmType.FirstPassAlarm));
				System.Threading.Thread.Sleep(1000);
				// Sent right after the first-pass alarm with no pause and before the count and
				// flag advance, so the first update carries 0 and false.
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInAreaPeopleCounterUpdatedEvent(1, counter, isPresenceAlarm, points));
				counter++;
				isPresenceAlarm = !isPresenceAlarm;
			}
		}
	}
}
