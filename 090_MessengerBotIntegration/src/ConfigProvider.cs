/*
 * Loads the server's full configuration and storage id from the configuration storage and caches
 * both. Each read builds a new request sender aimed at this server's local HTTP URL, using the
 * server entry and super-user credentials from the single-server config. GetFullConfig and
 * GetDeviceId fill their cache on first use. Refresh reloads both values and raises ConfigChanged.
 * All of them hold one lock, so concurrent callers never load at the same time.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.Common.Lib.Extensions;
using Gardalor.Common.Network;
using Gardalor.Common.Services;
using Gardalor.Common.Therads;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ConfigProviding.Requests;
using Gardalor.MessengerBotIntegration;
using Gardalor.Network;
using Microsoft.AspNet.SignalR.Client.Hubs;
using ConfigProviderRequestSender = Gardalor.ConfigProviding.ConfigProvider;

/// <summary>
/// Предоставляет конфигурацию Сервера, полученную из Единого хранилища конфигураций
/// </summary>
internal class MultiServerConfigProvider : IService, IMultiServerConfigProvider
{
    public event Action ConfigChanged;
    /// <summary>
    /// Guid.Empty marks the id as not loaded. A failed read also returns Guid.Empty, so the next
    /// call asks the storage again.
    /// </summary>
    public Guid GetDeviceId()
    {
        lock (_lockObj)
        {
            if (_storageId != Guid.Empty)
            {
                return _storageId;
            }

            var configProviderRequestSender = GetStorageRequestSender();
            _storageId = ReadStorageIdFromStorage(configProviderRequestSender);

            return _storageId;
        }
    }

    public void Refresh()
    {
        lock (_lockObj)
        {
            var configProviderRequestSender = GetStorageRequestSender();
            // A failed read stores null here, which makes the next GetFullConfig call retry the
            // load.
            _fullConfig = ReadConfigFromStorage(configProviderRequestSender);
            _storageId = ReadStorageIdFromStorage(configProviderRequestSender);
        }

        // Raised after the lock is released, so handlers do not run while holding it. It fires
        // even when both reads failed.
        ConfigChanged?.Invoke();
    }

    public CommonConfig GetFullConfig()
    {
        lock (_lockObj)
        {
            if (_fullConfig != null)
            {
                return _fullConfig;
            }

            var configProviderRequestSender = GetStorageRequestSender();
            _fullConfig = ReadConfigFromStorage(configProviderRequestSender);

            return _fullConfig;
        }
    }

    private CommonConfig ReadConfigFromStorage(ConfigProviderRequestSender configProviderRequestSender)
    {          
        // Errors are logged and turned into null, the same value the cache uses for not loaded.
        try {
            return configProviderRequestSender.GetSingleUserConfig();
        } catch (Exception ex) {
            _logger.LogException(ex, "Произошла ошибка при попытке чтения конфигурации с ЕХК. (22A3671F-9DDB-4E11-88E7-3E35876EF27C)");
            return null;
        }
    }

    private Guid ReadStorageIdFromStorage(ConfigProviderRequestSender configProviderRequestSender) {
        // A failure yields Guid.Empty, so the caller cannot tell it apart from an id that was
        // never read.
        try {
            return configProviderRequestSender.GetStorageId();
        } catch (Exception ex) {
            _logger.LogException(ex, "Произошла ошибка при попытке чтения Storage Id с ЕХК. (E2D8A602-B8F4-4623-8627-5C18016E7B63)");
            return Guid.Empty;
        }
    }

    private ConfigProviderRequestSender GetStorageRequestSender()
    {
        // The server's own id selects its entry in the single-server config, and the storage is
        // reached over HTTP at that entry's local URL.
        var singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig().Config;
        var serverId = _singleServerConfigReader.TryGetServerId();
        var server = singleServerConfig.GetServer(serverId);
        var networkProtocol = NetworkProtocol.Http;
        var serverUrls = server.GetServerUrls(networkProtocol);
                                                               
        var login = singleServerConfig.SuperUser;
        var pass = singleServerConfig.SuperPass;
        var authInfo = AuthInfo.CreateFromStrings(login, pass);
        // A new sender is built on every call, so nothing about the connection is cached in this
        // class.
        return new ConfigProviderRequestSender(serverUrls.LocalUrl, authInfo, 15000);
    }

    private readonly ISingleServerConfigReader _singleServerConfigReader;
    /// <summary>
    /// Null until the first successful read. Read and written only under _lockObj, together with
    /// _storageId.
    /// </summary>
    private CommonConfig _fullConfig;
    private Guid _storageId;
    private readonly IMcLogger _logger = SmartAssistantLoggers.ServiceLogger;

    /// <summary>
    /// Объект для синхронизации потоков при чтении/записи настроек
    /// </summary>
    private readonly object _lockObj = new object();

    public MultiServerConfigProvider(
        ISingleServerConfigReader singleServerConfigReader)
    {
        _singleServerConfigReader = singleServerConfigReader;
    }
}
