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
	/// processors) in the context it is given.
	/// </summary>
	public interface CommandProcessor : ICommandProcessor2
	{
		object Execute(CommandContext commandContext);
	}

	/// <summary>
	/// What a server's command runs against (the server's services the command processors use).
	/// </summary>
	public interface CommandContext
	{
	}
}
