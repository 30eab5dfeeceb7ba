using System;
using System.Collections.Concurrent;

/// <summary>
/// The clients connected to this server, by client id, with the name of the user each one is working as;
/// one shared instance of the server.
/// </summary>
public class ConnectedClientsInfoStorage
{
    private readonly ConcurrentDictionary<Guid, string> _userNames = new ConcurrentDictionary<Guid, string>();

    public void UpdateClientUserName(Guid clientId, string userName)
    {
        _userNames[clientId] = userName;
    }
}
