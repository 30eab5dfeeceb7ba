using System;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>Which kinds of one channel's events an info channel receives.</summary>
	[Serializable]
	[GardalorSerializable]
	public class ChannelEventSubscription
	{
		public ChannelEventSubscription(Guid channelId, ChannelEventTypes channelEventTypes)
		{
			ChannelId = channelId;
			ChannelEventTypes = channelEventTypes;
		}

		public Guid ChannelId { get; private set; }

		public ChannelEventTypes ChannelEventTypes { get; private set; }
	}

	public static class ChannelEventTypesHelper
	{
		/// <summary>The kinds any of the values names.</summary>
		public static ChannelEventTypes GetCombinedValue(params ChannelEventTypes[] values)
		{
			var combined = ChannelEventTypes.None;
			foreach (var value in values)
				combined |= value;
			return combined;
		}
	}

	/// <summary>Sent to a client's info channel when the server has more clients than its licence allows.</summary>
	[Serializable]
	[GardalorSerializable]
	public class ClientLimitExceededEvent : RawEvent
	{
		public ClientLimitExceededEvent(int limit)
		{
			Limit = limit;
		}

		public int Limit { get; private set; }
	}
}
