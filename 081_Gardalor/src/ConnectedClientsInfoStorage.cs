using System;
using Gardalor.Config;

/// <summary>
/// The clients connected to this server (ClientConnectionsService, one shared instance): a client's connection is
/// added or refreshed as its requests come with the user it works as, and a client's user name is kept by its id.
/// </summary>
public interface ConnectedClientsInfoStorage
{
    void AddOrUpdateClientConnection(ClientConnection clientData, User user);

    void RegisterClientUser(Guid clientId, string userName);
}
