using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor.ClientServer;

/// <summary>
/// The information of each server the client has an authorization on.
/// </summary>
public interface IServerClient
{
    Task<List<ServerInfoEx>> GetServerInfosAsync();
}
