/*
 * Simulates a built-in thermal alarm analyst. No stream is opened. Every 5 seconds, until
 * cancellation or isRunning, the loop sends an alarm with a random temperature and a random
 * rectangle in coordinates from 0 to 1.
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

	public class ObjectAnalystStream : CameraStreamBase
	{
		public ObjectAnalystStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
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
			Logger.WriteInfo("Thermal alarm analyst started");
			while (!isRunning && !token.IsCancellationRequested)
			{
				var x = RandomSource.NextRandom(0, 100) / 100.0;
				var y = RandomSource.NextRandom(0, 100) / 100.0;
				var width = RandomSource.NextRandom(10, 100) / 100.0;
				var height = RandomSource.NextRandom(10, 100) / 100.0;
				var rect = new Rect(x, y, width, height);
				// The rectangle is shifted back inside the frame. For example, x 0.8 and width 0.5
				// give Right 1.3, so X becomes 0.5. The bottom edge is handled the same way.
				if (rect.Right >= 1.0)
				{
					rect.X -= rect.Right - 1.0;
				}
				if (rect.Bottom >= 1.0)
				{
					rect.Y -= rect.Bottom - 1.0;
				}
				// Random integer divided by 10 gives about 35.0 to 40.0.
				var temperature = RandomSource.NextRandom(350, 400) / 10.0;
				var alarmEvent = new CameraBuiltInThermalAlarmEvent(temperature, rect);
				base.SendCameraBuiltInAnalystEvent(alarmEvent);
				Thread.Sleep(5000);
			}
		}
	}
