using System;

namespace Gardalor.ClientServer.RemoteClientControl.Processors
{
	/// <summary>
	/// A command a client runs (sent through its info channel, RemoteCommandDispatcher): its id (the client's answer
	/// names it), the client it is meant for (its monitor's id, or its address or login with the monitor's number),
	/// and whether the sender waits for the answer.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public abstract class ClientSideProcessor : ClientCommandPayload, CommandProcessor
	{
		/// <summary>A client-side command is never run by the server it reaches: RemoteCommandDispatcher sends it on.</summary>
		public bool ExecuteOnTargetServer
		{
			get { return false; }
		}

		/// <summary>The request it is made from sets its members; nothing is left to check.</summary>
		public virtual bool ValidateArguments()
		{
			return true;
		}

		public void InitCommandProcessor(Gardalor.Config.User user, System.Collections.Generic.IEnumerable<CommandArgument> arguments)
		{
		}

		/// <summary>The client runs it (ExecuteInternal), not a server.</summary>
		public object Execute(CommandContext commandContext)
		{
			throw new NotSupportedException(GetType().Name + " runs on the client.");
		}

		public Guid Id { get; set; } = Guid.NewGuid();

		public Guid MonitorId { get; set; }

		public string ClientIp { get; set; }

		public string ClientLogin { get; set; }

		public int Monitor { get; set; }

		public bool DisableDeliveryNotification { get; set; }

		/// <summary>Whether the client answers the command (with the result of its execution).</summary>
		public virtual bool HasResponse
		{
			get { return false; }
		}

		/// <summary>What the command does in the client that takes it (the client program hands in its context).</summary>
		protected virtual object ExecuteInternal(ClientProcessorExecContext clientProcessorExecContext)
		{
			return null;
		}
	}

	/// <summary>
	/// Asks a client about one of its monitors (MonitorId); the client answers with its ClientMonitorInfo.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class GetMonitorInfoProcessor : ClientSideProcessor
	{
	}
}
