/*
 * Assembles an archive sub-stream by giving its base class the parts it needs: archive support
 * switched on, the segment source and fragment provider from this folder built from the device
 * settings, an alarm trigger sink constructed with false, and frame sources from the shared
 * factory.
 */
using Gardalor.RealTimeFrameProviding;
using Basic;

namespace CameraStreaming
{
	internal class ArchiveSubStream : StreamHelpers.ArchiveSubStreamBase
	{
		/// <summary>
		/// Four fixed levels in ascending order from 0.25 to 2.0; static, so every instance shares
		/// the same array.
		/// </summary>
		public static readonly double[] ZoomLevels = new double[4]
		{
			0.25,
			0.5,
			1.0,
			2.0
		};

		public ArchiveSubStream(ConnectionParameters config, ArchiveSubStreamParameters parameters)
			: base(config, parameters)
		{
		}

		protected override bool IsArchiveSupported()
		{
			return true;
		}

		public override StreamHelpers.SegmentSourceBase CreateSegmentSource()
		{
			return new ArchiveSegmentSource(DeviceSettings);
		}

		protected override StreamHelpers.ArchiveProviderBase CreateFragmentProvider()
		{
			return new ArchiveFragmentProvider2(DeviceSettings);
		}

		protected override StreamHelpers.AlarmTriggerSink CreateAlarmTriggerSink()
		{
			return new StreamHelpers.DefaultAlarmTriggerSink(false);
		}

		protected override StreamHelpers.FrameSourceBase CreateFrameSource(DeviceEvents.FrameBuffer frameBuffer)
		{
			return StreamHelpers.FrameSourceFactory.Create(frameBuffer);
		}
	}
}
