using System;
using Gardalor.Config;

namespace Gardalor.RealTimeFrameProviding.EventInitiators
{
	/// <summary>A user's scenario run on a channel by a client (the scenario's name, the client's address).</summary>
	[Serializable]
	[GardalorSerializable]
	public class UserScenarioEventInitiator : EventInitiator
	{
		public UserScenarioEventInitiator(Guid channelId, Guid userId, string scenarioName, string userData)
		{
			ChannelId = channelId;
			UserId = userId;
			ScenarioName = scenarioName;
			UserData = userData;
		}

		public Guid ChannelId { get; private set; }

		public Guid UserId { get; private set; }

		public string ScenarioName { get; private set; }

		public string UserData { get; private set; }
	}
}

namespace Gardalor.RealTimeFrameProviding.SaveableEvents.UserActions
{
	/// <summary>The event a user's scenario raises on its channel when a client runs it.</summary>
	[Serializable]
	[GardalorSerializable]
	public class UserScenariosEvent : RawEvent
	{
		public UserScenario UserScenario { get; set; }

		public UserInitiator UserInitiator { get; set; }
	}
}
