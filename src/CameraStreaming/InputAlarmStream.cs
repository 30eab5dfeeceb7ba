using System.Threading;
using Basic;

namespace CameraStreaming
{
	using Basic.Device.Alarm;
	using Gardalor.RealTimeFrameProviding;
	
	/// <summary>
	/// Represents the sub stream to deal with receiving alarm informations from the devices
	/// </summary>
	internal class InputAlarmStream : AlarmSubStreamBase<string, IAlarmArea>
	{
		/// <summary>
		/// One client per stream, built from the connection settings and reused for each poll.
		/// </summary>
		private readonly CgiClient cgiClient;

		/// <summary>
		/// Initializes a new instance of the <see cref="InputAlarmStream"/> class.
		/// </summary>
		/// <param name="connectionConfig">Information data about connection</param>
		/// <param name="streamConfig">Information data about the stream with the actual and its parameters</param>
		public InputAlarmStream(ConnectionParameters connectionConfig, SubStreamParameters streamConfig) : base(connectionConfig, streamConfig)
		{
			this.cgiClient = new CgiClient(connectionConfig);
		}

		/// <summary>
		/// Called when need try connecting to the device
		/// </summary>
		/// <param name="token">The object for warning the new task what need cancel</param>
		/// <returns>True if connection is successful</returns>
		protected override bool OpenStream(CancellationToken token)
		{
			// The value 80 is passed to a member whose meaning is not shown here; it is kept as
			// is.
			this.Y5UlIf4uJcK(80);
			this.IOHelper = new IoHelper(this.LovlI4TGHUC);
			return true;
		}

		/// <summary>
		/// Gets the offset of data information in packet which indicates the type of the alarm
		/// </summary>
		/// <param name="rtf">The data packet for getting the data type correctly</param>
		/// <returns>It indicates the type of the current alarm</returns>
		protected override AlarmType GetAlarmDataType(string rtf)
		{
			// Every response is reported as an input activation regardless of its content, so the
			// packet argument is never inspected.
			return AlarmType.DigitalInput;
		}

		/// <summary>
		/// Requests the state of the alarm inputs from the device
		/// </summary>
		/// <param name="token">The object for warning the task what need cancel</param>
		/// <returns>The response of the device with the alarm input state</returns>
		protected override string RecieveData(CancellationToken token)
		{
			// request
			return this.cgiClient.ExecuteRequest("/cgi-bin/control.cgi?msubmenu=input&action=check");
		}
	}
}
