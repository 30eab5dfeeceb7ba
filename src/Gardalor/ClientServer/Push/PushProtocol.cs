using System;
using Gardalor.Config;

namespace Gardalor.ClientServer.Push
{
	/// <summary>
	/// The steps of a push agent's control link: clean up and wait, connect and introduce the channel, wait for the
	/// push server's commands; closing does nothing.
	/// </summary>
	public enum PushAgentState
	{
		InitState,
		ConnectState,
		CommandWaitState,
		ClosingState
	}

	/// <summary>
	/// What a command line of the push server ("sett", "cnct", "redr", "auth") asks of the agent.
	/// </summary>
	public enum PushCommand
	{
		UnknownCommandReceived,
		SettingsReceived,
		ConnectCommandReceived,
		RedirectCommandReceived,
		ReAuthorizeCommandReceived
	}

	/// <summary>
	/// What a connection to the push server carries, told once after the channel id was accepted: the agent's
	/// control link (Initialization) or one client's media link (Connecting).
	/// </summary>
	public enum ConnectionState
	{
		Initialization,
		Connecting
	}

	/// <summary>
	/// The channel as the push server is told of it (on "sett"), so it can open the channel as a push device.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class PushChannelDefinition
	{
		public Guid ChannelId { get; set; }

		public string ChannelName { get; set; }

		public bool UseAlternativeStream { get; set; }

		public string Login { get; set; }

		public string Password { get; set; }

		public Guid DevTypeId { get; set; }

		public bool PushDeviceChannel { get; set; }

		public VideoStreamFormats MainStreamFormat { get; set; }

		public VideoStreamFormats AltStreamFormat { get; set; }

		public VideoStreamFormats SecondAltStreamFormat { get; set; }

		public VideoStreamFormats ThirdAltStreamFormat { get; set; }
	}

	/// <summary>
	/// The push server's request (after "cnct") for the channel's video: Id names the client the media link is for.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class PushRequest
	{
		public Guid Id { get; set; }
	}
}
