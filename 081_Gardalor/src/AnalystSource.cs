using System;
using System.Collections.Generic;

/// <summary>
/// The analysers the server knows (GetEnumerations): the analytics engines and preprocessors by id. No plug-in
/// registers an analyser with this server's plug-in host, so both stay empty.
/// </summary>
internal static class AnalystSource
{
    private static readonly AnalystEnumerations Enumerations = new AnalystEnumerations();

    public static AnalystEnumerations GetEnumerations()
    {
        return Enumerations;
    }

    /// <summary>The server's plug-in host (the device types and media streams the plug-ins registered).</summary>
    public static Gardalor.ServerPluginHost GetInstance()
    {
        return PluginFactory.GetDeviceRegistry();
    }
}

/// <summary>The known analysers by kind, each by id.</summary>
internal class AnalystEnumerations
{
    public Dictionary<Guid, AnalystDescription> AllowedEngines { get; } = new Dictionary<Guid, AnalystDescription>();

    public Dictionary<Guid, AnalystDescription> AllowedPreprocessors { get; } = new Dictionary<Guid, AnalystDescription>();
}

/// <summary>An analyser's description: its title.</summary>
internal class AnalystDescription
{
    public string Title { get; set; }
}
