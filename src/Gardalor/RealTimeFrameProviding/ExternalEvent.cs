using System;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// An event an external system raised on a channel (the "generateexternalevent" command): the system's name, its
	/// information and its event code.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ExternalEvent : RawEvent
	{
		public string SystemName { get; set; }

		public string Information { get; set; }

		public int EventCode { get; set; }
	}

	/// <summary>
	/// An alarm an external system set on a channel ("externalalarmstart"); its reason is the event's comment.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ExternalAlarmStartEvent : RawEvent
	{
	}

	/// <summary>
	/// The end of an external system's alarm on a channel ("externalalarmend").
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class ExternalAlarmEndEvent : RawEvent
	{
	}
}
