/*
 * Answers mobile push queries about servers, users and the super user from the common
 * configuration. Each public method gets the configuration through GetFullConfig, which falls back
 * to the backup service on a ConfigStorageException. Each also catches any other exception, logs
 * it to the "MobilePush" logger and returns a fallback value: an empty list, an empty string, -1,
 * Guid.Empty, false or null. The current server id and the push-enabled flag come from
 * CameraStatisticsContextFactory instead of the configuration.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.MobilePush;
using Gardalor.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

internal class ServerConfigService : IMobilePushServices, IService
{
    /// <summary>
    /// Supplies both the common config provider and the backup service used by GetFullConfig.
    /// </summary>
    private readonly IConfigService _calculateObjectHashHandler;

    public IEnumerable<Guid> GetServerIds()
    {
        try
        {
            // The config is fetched here, but Select is deferred, so projecting the ids happens
            // when the caller enumerates, outside this try.
            return GetFullConfig().Servers.Select(t => t.Id);
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(ex, "get server ids exception");
            return new List<Guid>();
        }

    }

    public string GetServerIp(Guid id)
    {
        try
        {
            // First throws when no server has this id; the catch turns that into an empty string.
            return GetFullConfig().Servers.First(t => t.Id == id).Ip;
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(ex, "get server ip exception");
            return string.Empty;
        }
    }

    public int GetServerPort(Guid id)
    {
        try
        {
            // An unknown id makes First throw, which is reported as port -1.
            return GetFullConfig().Servers.First(t => t.Id == id).Port;
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(ex, "get server port exception");
            return -1;
        }
    }

    public Guid GetCurrentServerId()
    {
        try
        {
            return CameraStatisticsContextFactory.GetCurrentServerId();
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(ex, "get current id exception");
            // new Guid() is Guid.Empty, the value callers see when the current id cannot be read.
            return new Guid();
        }
    }

    public bool CanReceiveMobilePush(string name)
    {
        try
        {
            var config = GetFullConfig();
            // Names such as "user@host" are reduced to "user" before the lookup, so logins with
            // and without a domain part find the same user.
            var realName = GetRealName(name);
            var user = config.GetUserByName(realName);
            // An unknown user yields false; a user whose Group is null throws and also ends as
            // false through the catch.
            return user != null && user.Group.CanReceiveMobilePush;
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(ex, "get permission exception");
            return false;
        }
    }

    public bool IsMobilePushEnabledOnServer()
    {
        try
        {
            return CameraStatisticsContextFactory.ServerSettings.GatewaySettings.IsMobilePushEnabled;
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(ex, "get server permission exception");
            return false;
        }
    }

    public string GetSuperUserName()
    {
        try
        {
            return GetFullConfig().SuperUser;
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(ex, "get name exception");
            return string.Empty;
        }
    }

    public string GetSuperUserHash()
    {
        try
        {
            // Returns the config's SuperPass value unchanged.
            return GetFullConfig().SuperPass;
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(ex, "get hash exception");
            return string.Empty;
        }
    }

    public ServerUrls GetServerUrls(Guid id)
    {
        try
        {
            var protocol = NetworkProtocolProvider.GetNetworkProtocol();
            var servers = GetFullConfig().Servers;
            // First throws for an unknown id, and that case returns null, so callers must handle a
            // null ServerUrls.
            return servers.ToArray().First(t => t.Id == id).GetServerUrls(protocol);
        }
        catch (Exception ex)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(ex, "get url exception");
            return null;
        }
    }

    #region private

    public ServerConfigService(IConfigService calculateObjectHashHandler)
    {
        _calculateObjectHashHandler = calculateObjectHashHandler;
    }

    /// <summary>
    /// Only ConfigStorageException switches to the backup config; any other exception, or a failing
    /// backup, propagates to the calling public method's catch.
    /// </summary>
    CommonConfig GetFullConfig()
    {
        try
        {
            return _calculateObjectHashHandler.CommonConfigProvider.ReceiveNewCommonConfigInRequestHandler().ReceiveConfig();
        }
        catch (ConfigProviding.ConfigStorageException ex)
        {
            ConfigStorageLoggers.LogExceptionInfo(ex, "Не удалось получить конфигурацию с ЕХК. Берем из бекапа.");
            return _calculateObjectHashHandler.BackupService.GetConfig();
        }
    }

    private string GetRealName(string name)
    {
        // логин берется до знака "@"
        if (!name.Contains('@'))
        {
            return name;
        }
        var names = name.Split('@');
        return names.Length >= 2 ? names[0] : string.Empty;
    }
    #endregion
}
