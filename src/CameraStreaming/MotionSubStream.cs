/*
 * Delivers motion alarms from the device's motiondata CGI feed. OpenStream builds the
 * MotionDetectionHelper6 and a CgiClient for that path, CreateReceiveParameters wraps two values
 * from the client in a FrameSource, PlaybackLoop obtains the AlarmDataReader, and RecieveData
 * turns each chunk it reads into ASCII text for the base class to process.
 */
using System.Text;
using System.Threading;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm;
using StreamHelpers;

namespace CameraStreaming
{
	internal class MotionSubStream : AlarmSubStreamBase<string, IAlarmArea>
	{
		private AlarmDataReader alarmReader;

		private CgiClient cgiClient;

		public MotionSubStream(ConnectionParameters connectionParameters, SubStreamParameters subStreamParameters)
			: base(connectionParameters, subStreamParameters)
		{
			base.IsUsingRecieveTimeout = false;
		}

		protected override bool OpenStream(CancellationToken token)
		{
			base.Y5UlIf4uJcK(80);
			MdHelper = new MotionDetectionHelper6(base.G7RlIDkevo7(), base.LWnlIhSvJ2E, base.gA1lI7NeW7O);
			MdHelper.Initialize();
			cgiClient = new CgiClient(base.HotlSclHHs3, base.oNMlSrSnejO,
				"/axis-cgi/motion/motiondata.cgi", base.NC4lSvtppCK(), ConnectionInfoProvider.q1HPhS4C0bd(DeviceSettings),
				null, base.FOElSWQBdLx());
			cgiClient.bOMlY1arODG();
			return true;
		}

		protected override void PlaybackLoop(CancellationToken token)
		{
			alarmReader = jw4lStesCwO.xxBAOGQGsvU<AlarmDataReader>(wUUlSC0XO2e);
			base.PlaybackLoop(token);
		}

		/// <summary>
		/// Every chunk is reported as a movement detection alarm, whatever its content.
		/// </summary>
		protected override AlarmType GetAlarmDataType(string data)
		{
			return AlarmType.MovementDetectionAlarm;
		}

		protected override string RecieveData(CancellationToken token)
		{
			Basic.Data.ByteDataChunk segment = ((FrameSource2)alarmReader).XZ55CGK02Dw(token);
			// Decodes only the segment's window: its array, start offset and length, in the order
			// GetString expects.
			return Encoding.ASCII.GetString(((BufferSegment<byte>)segment).he0l1y8052u(),
				((BufferSegment<byte>)segment).Dlgl1SoLPTI(), ((BufferSegment<byte>)segment).YGfl1c7v8aL());
		}

		protected override IFrameSource CreateReceiveParameters()
		{
			// Relies on the cgiClient set in OpenStream; before that the field is null.
			return new FrameSource(cgiClient.qn4lYKukIJ8(), cgiClient.HSnlYwxbiSG(), null);
		}
	}
}
