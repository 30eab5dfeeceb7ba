using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ActiveDirectory;
using Gardalor.Config;
using Gardalor.ConfigProviding;

/// <summary>
/// The server's answers to its push sender (MessageSender): this server's id (its stored configuration), the servers
/// of the system with their addresses and the system's password (the common configuration), whether the device's user
/// is a user of the system, a server's name and port, and whether the licence the server holds (ILicenseAware) is there and not expired.
/// </summary>
internal class MobilePushMessageHolder : IMessageHolder
{
    private readonly ICommonConfigReader _commonConfigReader;
    private readonly ISingleServerConfigReader _serverConfigReader;
    private readonly ILicenseAware _licenseHolder;

    public MobilePushMessageHolder(ICommonConfigReader commonConfigReader, ISingleServerConfigReader serverConfigReader, ILicenseAware licenseHolder)
    {
        _commonConfigReader = commonConfigReader;
        _serverConfigReader = serverConfigReader;
        _licenseHolder = licenseHolder;
    }

    /// <summary>Active Directory users are known by their full name, as MessageSender matches them.</summary>
    public bool ValidateServerName(string userName)
    {
        return _commonConfigReader.GetCommonConfig().Users.Any(user =>
            (user is ActiveDirectoryUser ? ((ActiveDirectoryUser)user).FullUserName : user.Name) == userName);
    }

    /// <summary>No licence read (no key) or one past its time limit is not valid.</summary>
    public bool IsLicenseValid()
    {
        var licParams = _licenseHolder.LicenseParameters;
        return licParams != null && !(licParams.TimeLimit.HasValue && licParams.TimeLimit.Value < DateTime.Now);
    }

    public Guid GetDefaultServerId()
    {
        return _serverConfigReader.TryGetServerId();
    }

    public IEnumerable<Guid> GetServerIds()
    {
        return _commonConfigReader.GetCommonConfig().Servers.Select(server => server.Id).ToList();
    }

    public string GetServerDescription(Guid serverId)
    {
        return _commonConfigReader.GetCommonConfig().GetServer(serverId).GetServerUrl();
    }

    public string GetServerName(Guid serverId)
    {
        return _commonConfigReader.GetCommonConfig().GetServer(serverId).Name;
    }

    public int GetServerPort(Guid serverId)
    {
        return _commonConfigReader.GetCommonConfig().GetServer(serverId).Port;
    }

    public string GetHostPort()
    {
        return GetServerPort(GetDefaultServerId()).ToString();
    }

    public string GetHostName()
    {
        return _commonConfigReader.GetCommonConfig().GetServer(GetDefaultServerId()).Name;
    }

    public string GetPasswordToMobilePushServer()
    {
        return _commonConfigReader.GetCommonConfig().SuperPass;
    }
}
