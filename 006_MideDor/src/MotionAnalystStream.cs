/*
 * Simulates a temperature sensor. No stream is opened, and the playback loop raises a 5×5
 * temperature measurement event every 100 ms until cancellation is requested or isRunning becomes
 * true.
 */
using System.ServiceModel;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Device.Analysts.Events;
using Basic.Net;
using Gardalor.IpDevices.Events;

	internal class MotionAnalystStream : CameraStreamBase
	{
		public MotionAnalystStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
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
				var array = new float[5, 5];
				for (var row = 0; row < 5; row++)
				{
					for (var col = 0; col < 5; col++)
					{
						// The random integer (around 340 to 390) is divided by 10, giving readings
						// of about 34.0 to 39.0 in steps of 0.1.
						var temperature = RandomSource.NextRandom(340, 390) / 10.0f;
						array[row, col] = temperature;
					}
				}
				base.RaiseEvent(new TemperatureMeasurementDeviceEvent(array));
				Thread.Sleep(100);
			}
		}
	}
