/*
 * Simulates a thermal sensor by raising a fresh 5 by 5 grid of random temperatures roughly ten
 * times a second. Unlike the other generators here, it goes through the base's RaiseEvent with a
 * measurement event rather than the built-in analyst event path.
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
	internal class TemperatureMatrixAnalyst : CameraStreamBase
	{
		public TemperatureMatrixAnalyst(ConnectionParameters conParams, SubStreamParameters subParams)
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
			while (!isRunning && !cancellationToken.IsCancellationRequested)
			{
				// A new array is made each pass, so a frame already sent is never overwritten by
				// the next one.
				var frame = new float[5, 5];
				for (int rowIndex = 0; rowIndex < 5; rowIndex++)
				{
					for (int colIndex = 0; colIndex < 5; colIndex++)
					{
						// Dividing the integer draw by ten gives one decimal place: a draw of 365
						// becomes 36.5, so samples start at 34.0 and reach about 39.0 at most.
						float sample = RandomSource.NextRandom(340, 390) / 10f;
						frame[rowIndex, colIndex] = sample;
					}
				}
				base.RaiseEvent(new TemperatureMeasurementDeviceEvent(frame));
				// The 100 ms pause sets the rate to roughly ten frames per second, minus the time
				// spent filling the 25 cells.
				System.Threading.Thread.Sleep(100);
			}
		}
	}
}
