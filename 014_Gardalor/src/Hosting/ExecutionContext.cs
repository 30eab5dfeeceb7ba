/// <summary>
/// What the modules of one run are registered for: the command line the application was started with.
/// </summary>
public class ExecutionContext
{
	public ExecutionContext(CommandLineOptions options)
	{
		Options = options;
	}

	public CommandLineOptions Options { get; private set; }
}
