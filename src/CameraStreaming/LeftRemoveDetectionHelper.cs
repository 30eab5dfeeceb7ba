/*
 * Tracks a left-object rule and a removed-object rule, both built from the region points read for
 * get.vca.leftremove, and raises an event each time a rule's status in incoming data turns on.
 * Removed-object events are built and sent inline. Left-object events are handed to a started
 * Task, which passes a /vb.htm?vcaleftpoint URL to the rule and logs any failure instead of
 * throwing. okF5hUU9xPp must run before BBAAfLrU3EU, or alarmRules stays empty and no event is
 * raised.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.LeftAndRemovedObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using StreamHelpers;

namespace CameraStreaming     {
	class RuleBasedAlarmHandler :  AlarmHandlerBase
	{
		private List<AlarmRule> alarmRules = new List<AlarmRule>();

		public RuleBasedAlarmHandler(ConnectionParameters parameters, CgiWebClient helper) : base(parameters, helper)
		{
		}

		public override void  okF5hUU9xPp()
		{
			// The full list is built before it is assigned, so alarmRules is replaced in a single
			// step, and both rules share one points list.
			var list = new List<AlarmRule>();

			var points = XOjkBfgQjh8("get.vca.leftremove", "region");
			var objectLeftAlarmStatusHelper = new LeftObjectAlarmRule(points);
			list.Add(objectLeftAlarmStatusHelper);
			
			var objectRemoveAlarmStatusHelper = new RemovedObjectAlarmRule(points);
			list.Add(objectRemoveAlarmStatusHelper);

			alarmRules = list;
		}

		public override void BBAAfLrU3EU(string data)
		{
			foreach (var helper in alarmRules)
			{
				var newValue = pPikBoyv2wk(data, helper.I20kBYtAWjp());
				// The new value is stored with sLckVnCbtob only when cNpkVD7tHgp returns false for
				// it, and an event follows only when that value is true.
				if (!helper.cNpkVD7tHgp(newValue))
				{
					helper.sLckVnCbtob(newValue);
					if (newValue)
					{
						if (helper is LeftObjectAlarmRule)
						{
							var task = new Task(SendLeftObjectEvent, helper);
							task.Start();
						}
						else
						{
							var logEvent = helper.wtNAfSPbPS5();
							h5qkBWjS3iV(logEvent);
						}
					}
				}
			}
		}

		private void SendLeftObjectEvent(object obj)
		{
			// A failed cast, URL build or event build is caught here, because no caller awaits or
			// observes the task.
			try
			{
				var helper = (LeftObjectAlarmRule)obj;
				var url = CameraUrlBuilder.EXiPswGlsPr(XgMkBAAJ2Pm, s5ekB58SayJ, "/vb.htm?vcaleftpoint");
				var logEvent = helper.kVTkEvQjpUu(url);
				h5qkBWjS3iV(logEvent);
			}
			catch (Exception ex)
			{
				Logger.nm7lgTbBnOJ(ex, "Can not send object left event.");
			}
		}
	}

	class RemovedObjectAlarmRule : AlarmRule
	{
		public RemovedObjectAlarmRule(List<PointF> points) : base(points, "object_remove_alarm_status")
		{
		}

		public override RawEvent wtNAfSPbPS5()
		{
			return new CameraBuiltInRemovedObjectDetectionEvent(V9bkVwNEKkk());
		}
	}
}
