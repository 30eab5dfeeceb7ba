using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor.Config;
using Gardalor.ClientServer.Messages.Request;
using Gardalor.ClientServer.RemoteClientControl;

/// <summary>
/// Возвращает сведения об активных удалённых подключениях
/// </summary>
class RemoteConnectionProvider {

    private readonly ISingleServerConfigService _serverProvidingService;

    public RemoteConnectionProvider(ISingleServerConfigService serverProvidingService) {
        if (serverProvidingService == null) {
            throw new ArgumentNullException(nameof(serverProvidingService));
        }
        _serverProvidingService = serverProvidingService;
    }
    ///<summary>
    /// Возвращает всех подключённых к сервису ClientInfo
    ///</summary>
    public IEnumerable<RemoteConnectionInfo> GetActiveClientInfos() {
        var activeClients = GetActiveClientContexts().ToList();
        var activeClientInfos = new List<RemoteConnectionInfo>();
        foreach (var c in activeClients) {
            var state = c?.ClientData;
            if (state == null) {
                continue;
            }
            if (state.ClientId == Guid.Empty) {
                continue;
            }

            var cInfo = new RemoteConnectionInfo(ReReadIpAddress(state.Ip), state.Port, c.UserName, c.ProcssorId, state.ClientId);
            activeClientInfos.Add(cInfo);
        }
        return activeClientInfos;
    }

    ///<summary>
    /// Возвращает всех подключённых к сервису ClientContext
    ///</summary>
    private static IEnumerable<ClientContext> GetActiveClientContexts() {
        return ClientRegistry.GetConnections().Where(x => x.Value.GetClient() is ClientContext).Select(x => x.Value.GetClient()).Cast<ClientContext>();
    }

    ///<summary>
    /// Если IP равен 127.0.0.1, запрашивает у хранилища актуальный адрес сервера
    ///</summary>
    ///<param name="ip">Проверяемый адрес</param>
    private string ReReadIpAddress(string ip) {
        if (ip != "127.0.0.1") {
            return ip;
        }

        string actualIp;
        int actualPort;
        var serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();
        if (!TryReReadIpFromServerConfiguration(serverId, out actualIp, out actualPort)) {
            return ip;
        }
        return actualIp;
    }
    ///<summary>
    ///Запрашивает конфигурацию из хранилища
    ///</summary>
    private Gardalor.Config.CommonConfig GetConfigFromBackup() {
        return _serverProvidingService.ConfigRepository.GetConfig();
    }

    ///<summary>
    /// Запрашивает у конфигурации информацию об указанном сервере
    ///</summary>
    ///<param name="serverId"> Id сервера</param>
    ///<param name="ip"> IP сервера конфигурации</param>
    ///<param name="port"> Порт сервера конфигурации</param>
    ///<returns>false: если сервер не найден</returns>
    ///<returns>true: если сервер найден, и в out переменные выгружены данные о нём</returns>
    private bool TryReReadIpFromServerConfiguration(Guid serverId, out string ip, out int port) {
        ip = string.Empty;
        port = 0;
        var m = GetConfigFromBackup();
        var server = m.GetServerOrNull(serverId);
        if (server == null) {
            return false;
        }

        ip = server.Ip;
        port = server.Port;
        return true;
    }

}
