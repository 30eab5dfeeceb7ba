using System;

/// <summary>
/// The names and ids of the systems whose configurations are known: the system a server belongs to, and a
/// system's name.
/// </summary>
public interface ISystemInfoProvider
{
    Guid GetSystemIdByServer(Guid serverId);

    string GetSystemName(Guid systemId);
}
