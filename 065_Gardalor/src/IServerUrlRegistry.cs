using Gardalor;
using Gardalor.ClientServer;
using System.Collections.Generic;

/// <summary>
/// Сохранение и получение адресов серверов, на которых имеется авторизация
/// </summary>
public interface IServerUrlRegistry : IService
{
    /// <summary>
    /// Saves the addresses of a server that authorization succeeded on.
    /// </summary>
    void AddServerUrl(ServerUrls serverUrls);
    List<ServerUrls> GetServerUrls();
}
