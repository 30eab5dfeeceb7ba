using Gardalor;

/// <summary>
/// Notes in the configuration storage's log where the server's processing stood when a client was given its
/// configuration (GetSingleUserConfigRequestProcessor), at debug level.
/// </summary>
internal static class ConfigStateTracker
{
    public static void Update(string state)
    {
        LoggerHub.ConfigStorageBackupLogger.LogDebug("Configuration given, processing state: " + state);
    }
}

/// <summary>The server's processing stages whose state ConfigStateTracker notes.</summary>
internal static class ProcessingStates
{
    /// <summary>The tasks that give clients their configuration.</summary>
    public static readonly ProcessingStage Tasks = new ProcessingStage("Tasks");
}

/// <summary>One processing stage by its name.</summary>
internal class ProcessingStage
{
    private readonly string _name;

    public ProcessingStage(string name)
    {
        _name = name;
    }

    public string GetCurrentState()
    {
        return _name;
    }
}
