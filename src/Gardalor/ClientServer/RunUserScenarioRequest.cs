using System;

namespace Gardalor.ClientServer
{
	/// <summary>Asks the server to run one of a channel's user scenarios (RunUserScenarioRequestProcessor).</summary>
	[Serializable]
	[GardalorSerializable]
	public class RunUserScenarioRequest : ServerRequest
	{
		public RunUserScenarioRequest(ServerUrls serverUrls, Guid channelId, Guid scenarioId, AuthInfo authInfo)
			: base(serverUrls, channelId, authInfo)
		{
			ScenarioId = scenarioId;
		}

		public Guid ScenarioId { get; private set; }
	}

	/// <summary>What became of a user scenario asked to run: its event distributed, or an error.</summary>
	[Serializable]
	[GardalorSerializable]
	public class UserScenarioStatusResponse
	{
		public UserScenarioStatusResponse(UserScenarioStatus status)
		{
			Status = status;
		}

		public UserScenarioStatus Status { get; private set; }
	}

	public enum UserScenarioStatus
	{
		Error,
		SceenarioStarting
	}

	/// <summary>The operating system of the client that raised an event (unknown where the server does not learn it).</summary>
	public enum ClientOS
	{
		Unknown
	}
}
