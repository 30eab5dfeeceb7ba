/*
 * Listens on the camera's alert stream and routes each message to up to three consumers: base
 * motion-detection handling when camera motion detection is on, a thermal alarm dispatcher, and a
 * line-crossing parser. Whether each of the last two runs is fixed at construction from the
 * analyst settings. Thermal events come back through a dispatcher event that StartListening
 * subscribes and StopListening removes. Line-crossing events are sent directly. Both end in
 * SendCameraBuiltInAnalystEvent.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Device.Analysts.LineCrossing;
using Basic.Device.Analysts.ThermalAlarm;
using MideDor.DevCon.VeldeDor.Models.DS_2XXXXXX.Alarms;
using MideDor.DevCon.PSIA.Detection;
using MideDor.DevCon.PSIA.IO;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

internal class IsapiBuiltInAnalystStream : AnalystAlarmStreamBase
{
	/// <summary>
	/// Read once in the constructor, so changing the setting later does not affect a stream already
	/// built.
	/// </summary>
	private readonly bool _thermalAlarmEnabled;

	private readonly bool _lineCrossingEnabled;

	private readonly ThermalAlarmDispatcher _thermalAlarmDispatcher = new ThermalAlarmDispatcher();

	public IsapiBuiltInAnalystStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		_motionDetectionCommand = new MotionDetectionCgiCommand(conParams, null);

		_thermalAlarmEnabled = AnalystSettings.IsCameraBuiltInAnalystEnabled(ConParams, AnalystType.ThermalAlarm);

		_lineCrossingEnabled = AnalystSettings.IsCameraBuiltInAnalystEnabled(ConParams, AnalystType.LineCrossing);
	}

	protected override bool StartListening(CancellationToken b)
	{
		_thermalAlarmDispatcher.ThermalAlarmReceived += SendCameraBuiltInAnalystEvent;

		return base.StartListening(b);
	}

	protected override void StopListening()
	{
		_thermalAlarmDispatcher.ThermalAlarmReceived -= SendCameraBuiltInAnalystEvent;

		base.StopListening();
	}

	protected override PSIA_DetectionHelper CreateDetectionHelper(string b)
	{
		return new IsapiDetectionHelper(ConParams, OnMotionRegionsDetected, OnMotionEnded, b, _motionDetectionCommand.ProtocolPrefix);
	}

	protected override string GetAnalystStreamPath()
	{
		// With the /ISAPI prefix this yields /ISAPI/Event/notification/alertStream.
		return _motionDetectionCommand.ProtocolPrefix + "/Event/notification/alertStream";
	}

	protected override void OnAlarmDataReceived(ByteDataChunk b, string c, Dictionary<string, string> e)
	{
		if (ConParams.IsCamMDEnabled)
		{
			base.OnAlarmDataReceived(b, c, e);
		}

		// The chunk is decoded once and the same text goes to both analysts. Each check is
		// independent, so one message can feed both.
		string f = Encoding.UTF8.GetString(b.Buffer, b.BeginOffset, b.Length);
		if (_thermalAlarmEnabled)
		{
			_thermalAlarmDispatcher.HandleData(f, c);
		}

		if (_lineCrossingEnabled)
		{
			HandleLineCrossingData(f);
		}

	}

	private void HandleLineCrossingData(string b)
	{
		// A cheap text check skips the XML parse for messages that are not line-detection alarms.
		if (!NumberParser.ContainsText(b, "linedetection alarm"))
		{
			return;
		}

		try
		{
			EventNotificationAlert alert = EventNotificationParser.Parse(b);
			List<RegionPoint> e = alert.DetectionRegionList.DetectionRegionEntry.RegionCoordinatesList.RegionCoordinates;
			// The first two region points are taken as the line's end points. With fewer than two
			// points this throws and lands in the catch below.
			int f = int.Parse(e[0].PositionX);
			int m = int.Parse(e[0].PositionY);
			int p = int.Parse(e[1].PositionX);
			int s = int.Parse(e[1].PositionY);
			int t = int.Parse(alert.DetectionRegionList.DetectionRegionEntry.SensitivityLevel);
			// Any eventState other than exactly "active" marks the crossing as inactive.
			bool isActive = alert.EventState == "active";
			CameraLineCrossingDetectionEvent r = new CameraLineCrossingDetectionEvent(f, m, p, s, t, isActive, 1000, 1000);

			SendCameraBuiltInAnalystEvent(r);
		}
		catch (Exception ex)
		{
			// Parse failures of any kind are logged with the raw message, and no event is sent.
			Logger.Error(ex, "Line crossing detection data parsing error, massage: " + b);
		}
	}
}
