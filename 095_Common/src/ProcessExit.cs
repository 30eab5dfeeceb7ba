using System;

/// <summary>
/// Ends the process with an exit code, from whichever thread finds that the program cannot go on.
/// </summary>
public static class ProcessExit
{
	public static void Exit(int exitCode)
	{
		Environment.Exit(exitCode);
	}
}
