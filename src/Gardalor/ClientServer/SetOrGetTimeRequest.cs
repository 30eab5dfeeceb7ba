using System;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A client reads the server's clock (Get) or sets it to a UTC time first (Set); it is answered with the
	/// server's time, daylight-saving flag and UTC offset (SetOrGetTimeRequestProcessor).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class SetOrGetTimeRequest : ServerRequest
	{
		public SetOrGetTimeRequest(string serverUrl, AuthInfo authInfo, SetOrGetTimeAction action, long setTimeInUtcTicks)
			: base(serverUrl, authInfo)
		{
			Action = action;
			SetTimeInUtcTicks = setTimeInUtcTicks;
		}

		public SetOrGetTimeAction Action { get; private set; }

		/// <summary>The UTC time (ticks) the clock is set to when Action is Set.</summary>
		public long SetTimeInUtcTicks { get; private set; }

		public enum SetOrGetTimeAction
		{
			Get,
			Set
		}

		/// <summary>The server's time when it answered.</summary>
		[Serializable]
		[GardalorSerializable]
		public class McTimeStatus
		{
			public long UtcTicks { get; set; }

			public bool IsDaylightSavingTime { get; set; }

			public TimeSpan UtcOffset { get; set; }
		}
	}
}
