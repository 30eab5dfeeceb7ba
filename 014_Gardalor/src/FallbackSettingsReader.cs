using System;
using Gardalor.Config;
using Gardalor.ConfigProviding;

/// <summary>
/// The server's stored settings and identifier as the start falls back on them when the single-server
/// configuration holds none: the one SingleServerConfigModifier the configuration module registers,
/// under the names the server calls.
/// </summary>
internal class FallbackSettingsReader
{
    private readonly SingleServerConfigModifier _modifier;

    public FallbackSettingsReader(SingleServerConfigModifier modifier)
    {
        if (modifier == null)
            throw new ArgumentNullException("modifier");
        _modifier = modifier;
    }

    /// <summary>Creates and stores a new identifier, replacing the stored one.</summary>
    public Guid GetServerId()
    {
        return _modifier.GenerateNewServerId();
    }

    public ServerSettings GenerateNewServerSettings()
    {
        return _modifier.GenerateNewServerSettings();
    }

    public void SaveServerSettings(ServerSettings serverSettings)
    {
        _modifier.SaveServerSettings(serverSettings);
    }
}
