using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Alarm;
using System.Net;
using System.Threading;

namespace CameraStreaming
{
	/// <summary>
	/// Polls the digital inputs over HTTP. Every reply is reported as an input activation alarm.
	/// </summary>
	public class InputAlarmSubStream : AlarmSubStreamBase<string, IAlarmArea>
	{
		private string inputStatePath;

		protected PortCgiSettings CgiSettings;

		public InputAlarmSubStream(ConnectionParameters config, SubStreamParameters parameters)
			: base(config, parameters)
		{
			CgiSettings = new PortCgiSettings();
		}

		/// <summary>
		/// The port defaults to 80. The IO helper and the input path are set up before the base
		/// connect, because polling depends on both.
		/// </summary>
		protected override bool OpenStream(CancellationToken cancellationToken)
		{
			SetDefaultPort(80);
			base.IOHelper = new InputStateIOHelper(base.OnInputStateChanged);
			inputStatePath = CgiPathBuilder.BuildPortPath(GetConnectionConfig(), DigitalPortType.Input, CgiSettings.GetBasePath(), CgiSettings.GetInputPath());
			return base.OpenStream(cancellationToken);
		}

		protected override AlarmType GetAlarmDataType(string data)
		{
			return AlarmType.InputActivation;
		}

		/// <summary>
		/// Each poll sends one CGI request and returns the raw response text for InputStateIOHelper
		/// to parse.
		/// </summary>
		protected override string RecieveData(CancellationToken cancellationToken)
		{
			WebRequest request = StreamHelpers.WebRequestFactory.CreateGetRequest(new StreamHelpers.RequestSettings(GetConnectionConfig(), inputStatePath));
			return CgiCommandExecutor.Execute(request);
		}
	}
}
