using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;

/// <summary>
/// Сервис, следящий за удаленным входом клиентов
/// </summary>
internal interface IRemoteClientRegistry : IService
{
  /// <summary>
  /// Регистрация удаленного подключения клиента.
  /// </summary>
  /// <param name="user">Пользователь, зарегистрированный в системе с правами на удаленное подключение</param>
  /// <param name="clientId">Идентификатор удаленного клиента, по которому регистрируется соединение</param>
  /// <param name="serverId">Идентификатор сервера, к которому происходит подключение</param>
  bool TryAddClientConnection(User user, Guid clientId, Guid serverId);

  /// <summary>
  /// Удаление удаленного подключения клиента по идентификатору
  /// </summary>
  /// <param name="clientId">Идентификатор удаленного клиента</param>
  void DisconnectClient(Guid clientId);
  
  /// <summary>
  /// Удаление удаленного подключения клиента по его информации
  /// </summary>
  /// <param name="remoteConnectionsInfos">коллекция уникальных ключей идентификации удаленных подключений клиентов</param>
  /// <param name="serverId">идентификатор сервера</param>
  void DisconnectClients(List<RemoteConnectionInfo> remoteConnectionsInfos, Guid serverId);

  /// <summary>
  /// Заменяет список удаленных подключений клиента
  /// </summary>
  /// <param name="clientId">Идентификатор удаленного клиента</param>
  /// <param name="remoteConnectionsInfos">Список информации о подключениях клиента</param>
  void ReplaceConnections(Guid clientId, List<RemoteConnectionInfo> remoteConnectionsInfos);
}
