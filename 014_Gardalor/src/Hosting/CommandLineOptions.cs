using System;
using System.Linq;

/// <summary>
/// The command line of a run. Given the arguments of Environment.GetCommandLineArgs, the first one
/// is the program's path and is left out of Arguments.
/// </summary>
public class CommandLineOptions
{
	public CommandLineOptions(string[] args, bool firstIsProgramPath)
	{
		Arguments = (args ?? new string[0]).Skip(firstIsProgramPath ? 1 : 0).ToArray();
	}

	public string[] Arguments { get; private set; }

	/// <summary>
	/// Runs in the console when started by a user or on a system without Windows services (Mono
	/// on Unix); otherwise the service control manager runs it as a service.
	/// </summary>
	public bool IsConsole
	{
		get { return Environment.UserInteractive || Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX; }
	}
}
