using System;
using System.Diagnostics;
using System.Linq;

/// <summary>The environment the server runs in: its command line and the archive type its update comes in.</summary>
public interface IPlatformEnvironment
{
    /// <summary>The arguments the server was started with (to start it again the same way).</summary>
    string GetCommandLine();

    /// <summary>The extension of the update archive a client sends ("zip": the server unpacks it with its zip service).</summary>
    string GetArchiveType();
}

public class PlatformEnvironment : IPlatformEnvironment
{
    public string GetCommandLine()
    {
        return string.Join(" ", Environment.GetCommandLineArgs().Skip(1));
    }

    public string GetArchiveType()
    {
        return "zip";
    }
}

/// <summary>The processes of a name (without the executable's extension).</summary>
public class ProcessNameQuery
{
    public ProcessNameQuery(string name)
    {
        Name = name;
    }

    public string Name { get; private set; }
}

/// <summary>Starts and finds the computer's processes.</summary>
public class NativeProcessService
{
    public Process StartProcess(ProcessStartInfo startInfo)
    {
        return Process.Start(startInfo);
    }

    public Process[] GetProcessesByName(ProcessNameQuery query)
    {
        return Process.GetProcessesByName(query.Name);
    }
}
