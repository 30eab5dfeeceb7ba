/*
 * Keeps two in-memory maps: system id to system name, and server id to the id of the system that
 * owns it. AddSystemInfo fills both maps from a system's config, and the two lookups read them.
 * Registration is first-wins, and lookups of unknown ids throw instead of returning a default.
 */
using Gardalor;
using Gardalor.Config;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Сервис предоставляющий информацию об имени системы и различных идентификаторах системы
/// </summary>
public class SystemInfoProvider : IService, ISystemInfoCollector, ISystemInfoProvider
{
    #region Поля и свойства

    private readonly Dictionary<Guid, String> _systemNames = new Dictionary<Guid, String>();
    /// <summary>
    /// Filled from the Servers list of each added config.
    /// </summary>
    private readonly Dictionary<Guid, Guid> _serverSystemIds = new Dictionary<Guid, Guid>();

    #endregion

    #region Реализация

    /// <see cref="ISystemInfoProvider"/>
    public Guid GetSystemIdByServer(Guid serverId)
    {
        // An unknown server id throws InvalidOperationException.
        if (!_serverSystemIds.ContainsKey(serverId))
        {
            throw new System.InvalidOperationException(String.Format("Невозможно получить id системы для сервера id={0}. {{E18C0363-A6B6-466E-9867-EBA8B68BEB9B}}", serverId));
        }
        return _serverSystemIds[serverId];
    }

    /// <see cref="ISystemInfoProvider"/>
    public string GetSystemName(Guid systemId)
    {
        if (!_systemNames.ContainsKey(systemId))
        {
            throw new System.InvalidOperationException(String.Format("Невозможно получить имя системы id={0}. {{E18C0363-A6B6-466E-9867-EBA8B68BEB9A}}", systemId));
        }
        return _systemNames[systemId];
    }

    /// <see cref="ISystemInfoProvider"/>
    public void AddSystemInfo(String systemName, CommonConfig systemCommonConfig)
    {
        // systemCommonConfig and its Servers must be non-null.
        var systemId = systemCommonConfig.Id;
        var serverIds = systemCommonConfig.Servers.Select(s => s.Id);

        // First-wins: adding system A as "X" and then again as "Y" keeps "X". Likewise, a server
        // already mapped to A stays with A even if a later config lists it under B.
        if (!_systemNames.ContainsKey(systemId)) 
        { _systemNames.Add(systemId, systemName); }
        foreach (var serverId in serverIds)
        {
            if (!_serverSystemIds.ContainsKey(serverId))
            { _serverSystemIds.Add(serverId, systemId); }
        }
    }

    #endregion
}
