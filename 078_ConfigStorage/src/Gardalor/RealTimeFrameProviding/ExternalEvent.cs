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
}
