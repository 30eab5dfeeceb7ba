using System.Collections.Generic;

namespace Gardalor.ClientServer
{
	/// <summary>
	/// A command a client sends that can be passed on to another server (RedirectClientSideProcessorRequest).
	/// </summary>
	public interface ICommandProcessor2
	{
	}

	/// <summary>
	/// A client's command the server runs itself (RemoteCommandDispatcher: the ones that are not client-side
	/// processors) in the context it is given. The raw "command" request (CommandRequestProcessor) makes it for the
	/// request's type, gives it the user and the request's arguments and runs it when its arguments do.
	/// </summary>
	public interface CommandProcessor : ICommandProcessor2
	{
		/// <summary>Run on the server the request came to; otherwise handed to RemoteCommandDispatcher.</summary>
		bool ExecuteOnTargetServer { get; }

		bool ValidateArguments();

		void InitCommandProcessor(Gardalor.Config.User user, IEnumerable<CommandArgument> arguments);

		object Execute(CommandContext commandContext);
	}

	/// <summary>
	/// One argument of a command: a query parameter of the raw "command" request, by name.
	/// </summary>
	public class CommandArgument
	{
		public CommandArgument(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }

		public string Value { get; }
	}
}

namespace Gardalor
{
	/// <summary>
	/// What a server's command runs against (the server's services the command processors use).
	/// </summary>
	public interface CommandContext
	{
		IMcLogger Logger { get; }
	}
}
