using System.Diagnostics;

/// <summary>
/// Finds the running processes of a program, as the server ends its helper programs when it stops.
/// </summary>
public interface IGatewayCredentials
{
    Process[] GetRunningProcesses(ProcessNameFilter filter);
}
