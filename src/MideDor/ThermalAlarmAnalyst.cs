/*
 * Simulates a thermal alarm by sending, every five seconds, an alarm event with a random rectangle
 * between 0 and 1 and a random temperature. The rectangle is shifted back inside whenever its
 * right or bottom edge reaches 1.0. A log line marks the start of the loop.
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
using System.Xml.Linq;
using Newtonsoft.Json;
using Gardalor.CommonCon.FaceRecognition;

using Macroscop = MacroscopSDK;

namespace MideDor
{
	public class ThermalAlarmAnalyst : CameraStreamBase
	{
		public ThermalAlarmAnalyst(ConnectionParameters conParams, SubStreamParameters subParams)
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
			Logger.WriteInfo($"Thermal alarm analyst started");
			while (!isRunning && !cancellationToken.IsCancellationRequested)
			{
				// Positions are drawn from 0 and sizes from 10, each divided by 100, so
				// coordinates fall between 0 and 1 and each side is at least 0.1.
				var rectX = RandomSource.NextRandom(0, 100) / 100.0;
				var rectY = RandomSource.NextRandom(0, 100) / 100.0;
				var rectW = RandomSource.NextRandom(10, 100) / 100.0;
				var rectH = RandomSource.NextRandom(10, 100) / 100.0;
				Rect alarmRect = new Rect(rectX, rectY, rectW, rectH);
				// Shifts left by the overhang: X 0.7 with width 0.5 has Right 1.2, so X becomes
				// 0.5 and Right becomes 1.0; with width at most 1.0, X ends no lower than 0.
				if (alarmRect.Right >= 1.0)
				{
					alarmRect.X -= alarmRect.Right - 1;
				}
				// Same correction vertically: Y 0.6 with height 0.6 has Bottom 1.2, so Y becomes
				// 0.4.
				if (alarmRect.Bottom >= 1.0)
				{
					alarmRect.Y -= alarmRect.Bottom - 1;
				}
				// A draw of 372 gives 37.2; values start at 35.0 and keep one decimal place.
				var temp = RandomSource.NextRandom(350, 400)/10.0;
				var alarmEvent = new CameraBuiltInThermalAlarmEvent(temp, alarmRect);
				base.SendCameraBuiltInAnalystEvent(alarmEvent);
				System.Threading.Thread.Sleep(5000); 
			}
		}
	}
}
