/*
 * Polls a device's digital input states over HTTP and reports them as digital-input alarms.
 * OpenStream must run before RecieveData: it fixes port 80, installs an IO helper that calls
 * OnInputSignalLevelChanged, and builds the state query path. RecieveData then fetches the text at
 * that path with a GET request and returns it unparsed.
 */
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Alarm;
using System.Net;
using System.Threading;
// The Beward N/B-series inputs stream the plug-ins name Beward_BSeries_AlarmSubStream; its helpers under the
// built names: the Beward paths CgiPaths, the inputs-count query of ContactStateQueries, the "inputN=V" reader Axis_2xx_IO_Helper.
using PortCgiSettings = CgiPaths;
using InputStateIOHelper = MideDor.DevCon.Axis.Models.Axis_2xxCam.IO.Axis_2xx_IO_Helper;

namespace CameraStreaming
{
	public class InputAlarmSubStream : AlarmSubStreamBase<string, IAlarmArea>
	{
		/// <summary>
		/// Null until OpenStream builds it from the connection parameters and the input CGI paths.
		/// </summary>
		private string inputStatePath;

		protected PortCgiSettings CgiSettings;

		public InputAlarmSubStream(ConnectionParameters config, SubStreamParameters parameters)
			: base(config, parameters)
		{
			CgiSettings = new PortCgiSettings();
		}

		protected override bool OpenStream(CancellationToken cancellationToken)
		{
			SetServerAndPort(80);
			// The helper and the query path are set up before the base class opens the stream.
			base.IOHelper = new InputStateIOHelper(base.OnInputSignalLevelChanged);
			inputStatePath = ContactStateQueries.CreateContactStateUpdateQuery(conParams, DigitalPortType.Input, CgiSettings.AdminParamPath, CgiSettings.InputPath);
			return base.OpenStream(cancellationToken);
		}

		protected override AlarmType GetAlarmDataType(string data)
		{
			// Every payload is classed as a digital-input alarm; the data itself is not inspected.
			return AlarmType.DigitalInput;
		}

		protected override string RecieveData(CancellationToken cancellationToken)
		{
			WebRequest request = WebRequestFactory.CreateGetRequest(new RequestSettings(conParams, inputStatePath));
			return CgiCommandExecutor.DownloadString(request);
		}
	}
}
