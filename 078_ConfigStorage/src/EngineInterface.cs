/*
 * Answers the mobile push module's questions about servers, the current server, user and server
 * push permissions and the super user. Each answer comes from a freshly fetched CommonConfig or
 * from ChannelAccessChecker. Every public method catches any exception, logs it to the
 * "MobilePush" logger and returns a fallback instead: an empty list or string, -1, an empty Guid
 * or false. GetFullConfig asks the host's config service first and falls back to the host's file
 * service when that throws ConfigStorageException.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;

class EngineInterface : IEngineInterface, IService
{
    private readonly IConfigServiceHost _serviceHost;

    public EngineInterface(IConfigServiceHost serviceHost)
    {
        _serviceHost = serviceHost;
    }

    public System.Collections.Generic.IEnumerable<Guid> GetServerIds()
    {
        try
        {
            return this.GetFullConfig().Servers.Select(t => t.Id);
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "get server ids exception");
            return new System.Collections.Generic.List<Guid>();
        }
    }

    public string GetServerIp(Guid serverId)
    {
        try
        {
            // First throws InvalidOperationException when no server has this id, which lands in
            // the catch and yields an empty string.
            return GetFullConfig().Servers.First(t => t.Id == serverId).Ip;
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "get server ip exception");
            return String.Empty;
        }
    }

    public int GetServerPort(Guid serverId)
    {
        try
        {
            // As in GetServerIp, an unknown id ends in the catch, so -1 means either no such
            // server or a failed config read.
            return GetFullConfig().Servers.First(t => t.Id == serverId).Port;
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "get server port exception");
            return -1;
        }
    }

    public Guid GetCurrentId()
    {
        try
        {
            return ChannelAccessChecker.GetServerId();
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "get current id exception");
            // The fallback is Guid.Empty.
            return new Guid();
        }
    }

    public bool HasPermission(String login)
    {
        try
        {
            var fullConfig = GetFullConfig();
            // The user is looked up by the part before '@', so "user@domain" and "user" find the
            // same user; a null login throws inside and ends as false.
            var loginWithoutDomain = GetLoginWithoutDomain(login);
            var user = fullConfig.GetUserByName(loginWithoutDomain);

            // A missing user counts as no permission; otherwise the user's group decides.
            return user != null && user.Group.CanReceiveMobilePush;
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "get permission exception");
            return false;
        }
    }

    public bool HasServerPermission()
    {
        try
        {
            return ChannelAccessChecker.ServerSettings.GatewaySettings.IsMobilePushEnabled;
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "get server permission exception");
            return false;
        }
    }

    public string GetAdminName()
    {
        try
        {
            return this.GetFullConfig().SuperUser;
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "get name exception");
            return String.Empty;
        }
    }

    public string GetAdminPass()
    {
        try
        {
            return this.GetFullConfig().SuperPass;
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "get hash exception");
            return String.Empty;
        }
    }

    public string GetServerUrl(Guid serverId)
    {
        try
        {
            var servers = this.GetFullConfig().Servers;
            // The servers become an array once, or are used as is when already one, so the two
            // lookups below walk one collection instead of enumerating the source twice.
            var secServers = servers as SecServer[] ?? servers.ToArray();
            var ip = secServers.First(t => t.Id == serverId).Ip;
            var port = secServers.First(t => t.Id == serverId).Port;

            return ServerEndpoints.CreateServerUrl(ip, port);
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "get url exception");
            return String.Empty;
        }
    }

    /// <summary>
    /// Each call fetches the config anew from a service made by the host's factory; only
    /// ConfigStorageException switches to the backup file, and any other exception reaches the
    /// calling public method's catch.
    /// </summary>
    private CommonConfig GetFullConfig()
    {
        try
        {
            var storage = _serviceHost.ConfigDataServiceFactory.CreateService();
            return storage.ReceiveConfig();
        }
        catch (ConfigStorageException ex)
        {
            LoggerHub.LogExceptionWithMessage(ex, "Не удалось получить конфигурацию с ЕХК. Берем из бекапа.");
            return _serviceHost.ConfigDataFileService.GetConfig();
        }
    }

    private String GetLoginWithoutDomain(String login)
    {
        if (!login.Contains('@'))
            return login;

        var loginParts = login.Split('@');
        if (loginParts.Length >= 2) return loginParts[0];

        return String.Empty;
    }
}
