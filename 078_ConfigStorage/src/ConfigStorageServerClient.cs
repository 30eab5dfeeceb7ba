/*
 * Sends configuration-storage operations to a remote server by building a request object for each
 * call and passing it to ServerRequestExecutor, using the URLs, auth info and timeout fixed at
 * construction. Commands (save, send, remove) call ExecuteCommand and turn a non-null returned
 * error into a ConfigStorageException that carries it as the inner exception. Queries call
 * ExecuteRequest and wrap any thrown exception in a ConfigStorageException, and most of them also
 * reject a null result. The instance keeps no other state, so its methods can be called in any
 * order. ReceiveConfig builds on ReceiveSerializedConfig by un-gzipping the returned bytes into a
 * CommonConfig.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;
using ConfigStorage.Requests;
using Localization;
using Strings = Localization.Strings;

class ConfigStorageServerClient : IServerConfigClient
{
    private readonly ServerUrls _serverUrls;
    private readonly AuthInfo _authInfo;
    /// <summary>
    /// Timeout in milliseconds copied onto every request; the constructor default is 60000 (60 s),
    /// and ReceiveStorageStatus caps it lower.
    /// </summary>
    private readonly Int32 _timeoutMs;

    public ConfigStorageServerClient(ServerUrls serverUrls, AuthInfo authInfo, int timeoutMs = 60000)
    {
        _serverUrls = serverUrls;
        _authInfo = authInfo;
        _timeoutMs = timeoutMs;
    }

   /// <summary>
   /// Returns the attachment status unwrapped from the Box the server sends.
   /// </summary>
   public ServerAttachmentStatus ReceiveServerAttachmentStatus(Guid serverId) 
    {
        try
        {
            var request = new ServerAttachmentStatusRequest(
                _serverUrls,
                _authInfo,
                serverId: serverId);
            request.TimeoutMs = _timeoutMs;
            var response = ServerRequestExecutor.ExecuteRequest<Box<ServerAttachmentStatus>, Box<ServerAttachmentStatus>>(request);
            // This exception is thrown inside the try, so the catch below wraps it again. A null
            // response therefore reaches the caller as the "(2)" exception, with this one as its
            // inner exception.
            if (response == null) { throw new ConfigStorageException($@"Ошибка при получении ReceiveIsServerDetachedFromStorage (serverId = {serverId}) на сервере"); }
            return response.Value;
        }
        catch (Exception e)
        {
            throw new ConfigStorageException($@"Ошибка при получении ReceiveIsServerDetachedFromStorage (serverId = {serverId}) на сервере (2)", e);
        }
    }
    
    /// <summary>
    /// Sends an ActivateStorageRequest, passing serverId as its storageId.
    /// </summary>
    public void RemoveServerConfig(Guid serverId)
    {
        var request = new ActivateStorageRequest(_serverUrls, _authInfo, storageId: serverId);
        request.TimeoutMs = _timeoutMs;
        // ExecuteCommand reports failure by returning an error rather than throwing, so only a
        // non-null result means the command failed.
        var error = ServerRequestExecutor.ExecuteCommand(request);
        if (error != null) { throw new ConfigStorageException("Ошибка при активации ЕХК на сервере", error); }
    }

    public void SaveServerLicense(Gardalor.Config.LicParams param, Guid serverId)
    {
        var request = new SaveServerLicenseToStorageRequest(_serverUrls, _authInfo, serverId, param);
        request.TimeoutMs = _timeoutMs;
        var error = ServerRequestExecutor.ExecuteCommand(request);
        if (error != null) { throw new ConfigStorageException($@"Ошибка при сохранении лицензий (serverId = {serverId}) на сервере", error); }
    }

    /// <summary>
    /// The clientsInfo string is sent as the request's JSON payload.
    /// </summary>
    public void SendServerUrl(string clientsInfo, Guid serverId)
    {
        var request = new SaveClientsInfoToStorageRequest(_serverUrls, _authInfo, serverId: serverId, jsonInfo: clientsInfo);
        request.TimeoutMs = _timeoutMs;
        var error = ServerRequestExecutor.ExecuteCommand(request);
        if (error != null) { throw new ConfigStorageException($@"Ошибка при сохранении клиентской инфы (serverId = {serverId}) на сервере", error); }
    }

    public Gardalor.ClientServer.RemoteClientControl.SystemRemoteClientsInfo ReceiveRemoteClientsInfo()
    {
        try
        {
            var request = new Gardalor.ClientServer.RemoteClientControl.SystemRemoteClientsInfoRequest(_serverUrls, _authInfo);
            request.TimeoutMs = _timeoutMs;
            // Unlike most queries here, this one has no null check, so a null result goes straight
            // to the caller.
            return ServerRequestExecutor.ExecuteRequest<Gardalor.ClientServer.RemoteClientControl.SystemRemoteClientsInfo, Gardalor.ClientServer.RemoteClientControl.SystemRemoteClientsInfo>(request);
        }
        catch (Exception e)
        {
            throw new ConfigStorageException("Ошибка при получении списка подключенных клиентов", e);
        }
    }

    /// <summary>
    /// Returns the full configuration as gzip-compressed bytes. ReceiveConfig decompresses them.
    /// </summary>
    public byte[] ReceiveSerializedConfig()
    {
        byte[] result;
        try
        {
            var request = new GetFullZippedConfigRequest(_serverUrls, _authInfo);
            request.TimeoutMs = _timeoutMs;
            result = ServerRequestExecutor.ExecuteRequest<byte[], byte[]>(request);
        }
        catch (Exception e)
        {
            throw new ConfigStorageException(Strings.ConfigStorage.Errors.ErrorGetConfig, e);
        }
        // The null check sits outside the try, so this exception reaches the caller as thrown and
        // is not wrapped by the catch above.
        if (result == null) { throw new ConfigStorageException(Strings.ConfigStorage.Errors.GetConfigIsNull); }
        return result;
    }

    public DateTimeLabel ReceiveDateTimeLabel()
    {
        try
        {
            var request = new GetStorageDateTimeLabelRequest(_serverUrls, _authInfo);
            request.TimeoutMs = _timeoutMs;
            // A null label is returned as is; only transport or server failures become exceptions.
            return ServerRequestExecutor.ExecuteRequest<DateTimeLabel, DateTimeLabel>(request);
        }
        catch (Exception e)
        {
            throw new ConfigStorageException("Ошибка при получении текущего времени на сервере", e);
        }
    }

    public void SaveServerState(Guid serverId, Gardalor.ClientServer.PortSettings portSettings)
    {
        // The HTTP port is sent as the server port and the HTTPS port as the external port. A null
        // portSettings fails here, before any request is sent.
        var request = new SaveServerPortRequest(
            _serverUrls,
            serverId: serverId,
            serverPort: portSettings.GetHttpPort(),
            externalServerPort: portSettings.GetHttpsPort(),
            _authInfo);
        request.TimeoutMs = _timeoutMs;
        var error = ServerRequestExecutor.ExecuteCommand(request);
        if (error != null)
        {
            throw new ConfigStorageException(Strings.ConfigStorage.Errors.ErrorChangePort, error);
        }
    }

    public void SendServerPlatformInformation(Guid changedServerId, Gardalor.Config.PlatformInformation platformInformation)
    {
        var request = new Gardalor.ClientServer.SaveServerPlatformInformationRequest(
            _serverUrls,
            changedServerId,
            platformInformation,
            _authInfo: _authInfo);
        request.TimeoutMs = _timeoutMs;
        var error = ServerRequestExecutor.ExecuteCommand(request);
        if (error != null)
        {
            throw new ConfigStorageException(Strings.ConfigStorage.Errors.CommonConfigException, error);
        }
    }

    /// <summary>Saves the system's configuration in the storage (SaveConfigRequestProcessor).</summary>
    public void SaveConfig(Gardalor.Config.CommonConfig config)
    {
        // Any failure reported by the server surfaces under the generic CommonConfigException
        // message, with the server's error attached as the inner exception.
        var request = new SaveConfigRequest(_serverUrls, _authInfo, config);
        request.TimeoutMs = _timeoutMs;
        var error = ServerRequestExecutor.ExecuteCommand(request);
        if (error != null) { throw new ConfigStorageException(Strings.ConfigStorage.Errors.CommonConfigException, error); }
    }

    /// <summary>
    /// Uploads the raw plan bytes for one server. ReceiveServerConfigBytes reads them back with a
    /// GetPlanRequest.
    /// </summary>
    public void SendServerBytes(byte[] planBytes, Guid serverId)
    {
        var request = new SavePlanRequest(_serverUrls, _authInfo, serverId, planBytes);
        request.TimeoutMs = _timeoutMs;
        var error = ServerRequestExecutor.ExecuteCommand(request);
        if (error != null) { throw new ConfigStorageException(Strings.ConfigStorage.Errors.ErrorSavePlan, error); }
    }
    
    /// <summary>
    /// Downloads the compressed configuration and deserializes it straight from a decompressing
    /// stream, without first copying it into a second buffer.
    /// </summary>
    public Gardalor.Config.CommonConfig ReceiveConfig()
    {
        var a = ReceiveSerializedConfig();
        if (a != null)
        {
            // Both streams are disposed when the block exits, the GZip stream first. If the bytes
            // are not valid gzip, the decompression exception comes from the deserializer call and
            // is not wrapped in a ConfigStorageException.
            using (var memoryStream = new System.IO.MemoryStream(a))
            using (var gZipStream = new System.IO.Compression.GZipStream(memoryStream, System.IO.Compression.CompressionMode.Decompress))
            {
                return ConfigSerializer.Deserialize<Gardalor.Config.CommonConfig>(gZipStream);
            }
        }

        return null;
    }

    public Gardalor.ConfigProviding.StorageStatus ReceiveStorageStatus()
    {
        Gardalor.ConfigProviding.StorageStatus result;
        try
        {
            var request = new GetStorageStatusRequest(_serverUrls, _authInfo);
            // The status check waits at most 15 s. With the default 60000 ms, Math.Min gives
            // 15000; with a 5000 ms client timeout it stays 5000.
            request.TimeoutMs = Math.Min(15 * 1000, _timeoutMs);
            result = ServerRequestExecutor.ExecuteRequest<Gardalor.ConfigProviding.StorageStatus, Gardalor.ConfigProviding.StorageStatus>(request);
        }
        catch (Exception e)
        {
            throw new ConfigStorageException(Strings.ConfigStorage.Errors.ErrorGetStorageStatus, e);
        }
        // As with the other checks outside the try, a null status gets its own message rather than
        // being wrapped as a request failure.
        if (result == null) { throw new ConfigStorageException(Strings.ConfigStorage.Errors.StorageStatusIsNull); }
        return result;
    }

    public byte[] ReceiveServerConfigBytes(Guid serverId)
    {
        byte[] result;
        try
        {
            var request = new GetPlanRequest(_serverUrls, _authInfo, serverId);
            request.TimeoutMs = _timeoutMs;
            result = ServerRequestExecutor.ExecuteRequest<byte[], byte[]>(request);
        }
        catch (Exception e)
        {
            throw new ConfigStorageException(Strings.ConfigStorage.Errors.ErrorGetPlan, e);
        }
        // A missing plan is reported separately from a failed request, so callers can tell which
        // case occurred from the message.
        if (result == null) { throw new ConfigStorageException(Strings.ConfigStorage.Errors.ErrorPlanIsNull); }
        return result;
    }

    public Gardalor.ConfigProviding.CommonConfigInfo ReceiveStorageCommonConfigInfo()
    {
        Gardalor.ConfigProviding.CommonConfigInfo result;
        try
        {
            var request = new GetStorageCommonConfigInfoRequest(_serverUrls, _authInfo);
            request.TimeoutMs = _timeoutMs;
            result = ServerRequestExecutor.ExecuteRequest<Gardalor.ConfigProviding.CommonConfigInfo, Gardalor.ConfigProviding.CommonConfigInfo>(request);
        }
        catch (Exception e)
        {
            throw new ConfigStorageException("Не удалось получить CommonConfigInfo", e);
        }
        // A null result raises its own exception, distinct from the request-failure one above.
        if (result == null) { throw new ConfigStorageException("Ошибка при получении ReceiveStorageCommonConfigInfo на сервере: нуль"); }
        return result;
    }

    public Gardalor.ClientServer.Videowall.VideowallConfig ReceiveVideowallConfig()
    {
        Gardalor.ClientServer.Videowall.VideowallConfig result;
        try
        {
            var request = new GetVideowallConfigRequest(_serverUrls, _authInfo);
            request.TimeoutMs = _timeoutMs;
            result = ServerRequestExecutor.ExecuteRequest<Gardalor.ClientServer.Videowall.VideowallConfig, Gardalor.ClientServer.Videowall.VideowallConfig>(request);
        }
        catch (Exception e)
        {
            throw new ConfigStorageException(Strings.ConfigStorage.Errors.ErrorGetVideowallConfig, e);
        }
        // The videowall configuration follows the same pattern: request failures are wrapped, and
        // a null result gets a separate message.
        if (result == null) { throw new ConfigStorageException(Strings.ConfigStorage.Errors.ErrorVideowallConfigIsNull); }
        return result;
    }
}
