using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.PeopleCounting;

	/// <summary>
	/// The virtual camera's people counting: every 4 s its counters (2 more in, 1 more out each time; the
	/// overcrowding flag flips each time), as the other simulated analyst streams of the virtual camera.
	/// </summary>
	internal class CountingAnalystStream : CameraStreamBase
	{
		public CountingAnalystStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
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
			int personsIn = 0;
			int personsOut = 0;
			bool overcrowded = false;
			while (!token.IsCancellationRequested)
			{
				base.SendCameraBuiltInAnalystEvent(new CameraBuiltInPeopleCountersUpdatedEvent(personsIn, overcrowded, personsOut, overcrowded,
					personsIn - personsOut, overcrowded, personsIn + personsOut, overcrowded));
				personsIn += 2;
				personsOut += 1;
				overcrowded = !overcrowded;
				token.WaitHandle.WaitOne(4000);
			}
		}
	}
