using System.Diagnostics;

/// <summary>
/// Starts the program's processes and finds running ones: by process name, either all of them or only those whose
/// executable lies in a given folder. The platform's process manager implements it.
/// </summary>
public abstract class ProcessManagerBase
{
	public abstract void StartProcess(ProcessStartInfo startInfo);

	protected abstract Process[] FindProcesses(string fileName, string processName, bool findAll);
}
