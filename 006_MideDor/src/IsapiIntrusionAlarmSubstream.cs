/*
 * Reads the /ISAPI alert stream as multipart data split on the "boundary" marker. Each XML part
 * that describes an intrusion, area-entrance or area-exiting alarm becomes a camera analyst event.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Analysts.AreaMonitoring;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal class IsapiIntrusionAlarmSubstream : AlarmSubstreamBase
{
	public IsapiIntrusionAlarmSubstream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		MultipartReader.SetBoundary(Encoding.UTF8.GetBytes("boundary"));
	}

	protected override string GetAlertStreamPath()
	{
		return "/ISAPI/Event/notification/alertStream";
	}

	protected override void OnXmlDataReceived(ByteDataChunk b, string c, Dictionary<string, string> e)
	{
		// Parts whose content type does not mention xml are dropped before any decoding.
		bool f = c.Contains("xml");
		if (!f)
		{
			return;
		}

		string m = Encoding.UTF8.GetString(b.Buffer, b.BeginOffset, b.Length);
		bool s = IntrusionEventParser.TryParseIntrusionEvent(m, out CameraBuiltInIntrusionDetectionEvent p);
		if (s)
		{
			SendCameraBuiltInAnalystEvent(p);
		}
	}
}
