/*
 * Alarm rule keyed on loitering_entrance_alarm_status that turns its region points, through
 * V9bkVwNEKkk, into a built-in area loitering event.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaMonitoring;
using System.Collections.Generic;
using System.Drawing;

namespace CameraStreaming     {
	sealed class LoiteringAlarmRule : AlarmRule
	{
		public LoiteringAlarmRule(List<PointF> points) : base(points, "loitering_entrance_alarm_status")
		{
		}

		public override RawEvent wtNAfSPbPS5()
		{
			return new CameraBuiltInAreaLoiteringEvent(V9bkVwNEKkk());
		}
	}
}
