/*
 * Alarm sub-stream that keeps one HTTP connection open on a query supplied by a subclass and reads
 * the device's multipart response as a series of text chunks. On connection it builds the helpers
 * the subclass's alarm types call for, connects the client and then runs the base initialization.
 * Process puts a multipart parser over the client's buffer and runs the base receive loop. Release
 * frees the client before the base frees the helpers.
 */
using System.Threading;

using Gardalor.RealTimeFrameProviding;

using Basic.Device.Alarm.Detection;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Parsing;

namespace Basic.Device.Alarm
{
	public abstract class ContiniousHttpAlarmSubStream<TArea> : AlarmSubStreamBase<string, TArea>
		where TArea : AlarmArea, new()
	{
		readonly ParserHttpOptions _parserOptions = new ParserHttpOptions();
		HttpClient _httpClient;

		protected ContiniousHttpAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams) { }

		protected abstract AlarmType GetAlarmTypes();

		protected abstract string GetAlarmQuery();

		protected override bool OnInitializationOfConnection(CancellationToken cancellationToken)
		{
			SetKeepAliveTime(80);

			var alarmTypes = GetAlarmTypes();
			// The helpers must be created before the base initialization runs, because the base
			// initializes the motion helper only when it is non-null. If a flag is set but its
			// Create method is not overridden, the call throws here.
			if (alarmTypes.HasFlag(AlarmType.DigitalInput))
				IOHelper = CreateIOHelper();
			if (alarmTypes.HasFlag(AlarmType.MotionDetection))
				MdHelper = CreateMotionDetectionHelper();

			string alarmQuery = GetAlarmQuery();

			_httpClient = new HttpClient(_host, _authData, alarmQuery, _port,
				SecureConnectionHelper.IsSecureConnectionEnabled(conParams), null, _deviceGuid);
			_httpClient.Connect();
			return base.OnInitializationOfConnection(cancellationToken);
		}

		protected virtual IDigitalInputsHelper<string> CreateIOHelper()
		{
			throw new System.NotImplementedException("CreateIOHelper");
		}

		protected virtual DetectionBaseHelper<string, TArea> CreateMotionDetectionHelper()
		{
			throw new System.NotImplementedException("CreateMotionDetectionHelper");
		}

		protected override DataParserBase CreateParser()
		{
			// This reads _httpClient, so it works only after OnInitializationOfConnection has
			// created and connected the client.
			return new HttpDataParser(_httpClient.DataBuffer, _httpClient.ThreadGuiLock, _parserOptions);
		}

		protected override void Process(CancellationToken cancellationToken)
		{
			// The multipart parser is rebuilt over the client's buffer on every Process call, before
			// the base loop starts reading chunks through it.
			_parser = ParserFactory.Create<HttpMultipartParser>(CreateParser());
			base.Process(cancellationToken);
		}

		protected override string RecieveData(CancellationToken cancellationToken)
		{
			var commonData = _parser.ReadChunk(cancellationToken);
			// Each multipart chunk is decoded as UTF-8 from its offset and length. The resulting
			// string is what GetAlarmDataType and the helpers work on.
			return System.Text.Encoding.UTF8.GetString(commonData.Buffer, commonData.BeginOffset, commonData.Length);
		}

		protected override void ReleaseResources()
		{
			// The null-conditional call handles a release that comes before the client was ever
			// created.
			_httpClient?.FreeResources();
			base.ReleaseResources();
		}
	}
}
