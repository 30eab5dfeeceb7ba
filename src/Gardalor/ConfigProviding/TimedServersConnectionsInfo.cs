using System;
using System.Collections.Generic;

namespace Gardalor.ConfigProviding
{
	/// <summary>
	/// When each server last called the configuration store (UTC), with the store's time when this was taken.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class TimedServersConnectionsInfo
	{
		public TimedServersConnectionsInfo(Dictionary<Guid, DateTime> lastRequestTimesUtc, DateTime currentTimeUtc)
		{
			LastRequestTimesUtc = new Dictionary<Guid, DateTime>(lastRequestTimesUtc);
			CurrentTimeUtc = currentTimeUtc;
		}

		public Dictionary<Guid, DateTime> LastRequestTimesUtc { get; }

		public DateTime CurrentTimeUtc { get; }
	}
}
