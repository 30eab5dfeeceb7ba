/*
 * Declares every mutating operation on the shared configuration, most of them keyed by a server
 * Guid. Argument order is not uniform. SetServerName, SaveServerState, SaveServerNetworkInfo and
 * SaveServerPlatformInformation take the server id first. SaveServerLicense, SaveLicenseData and
 * SetServerAddress take it last, so check the order when calling.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer.Videowall;

internal interface IConfigWriter
{
    void SaveServerLicense(LicParams param, Guid serverId);

    /// <summary>
    /// Takes the acting user alongside the config being attached.
    /// </summary>
    void AttachSystemAndSaveConfig(CommonConfig attachableConfig, User executingUser);

    void RemoveServer(Guid serverId);

    void ResetLicenses();

    void RemoveServerData(Guid serverId);

    void SetServerName(Guid serverId, string serverName);

    void SaveServerState(Guid serverId, IServerStateUpdate stateUpdate);

    void SaveServerNetworkInfo(Guid changedServerId, ServerNetworkInfo serverNetworkInfo);

    void SaveServerPlatformInformation(Guid changedServerId, PlatformInformation platformInformation);

    void SaveConfig(CommonConfig newConfig);

    void SaveLicenseData(byte[] licenseData, Guid serverId);

    void SaveVideowallConfig(VideowallConfig videowallConfig);

    void SetServerAddress(string address, Guid serverId);

    /// <summary>
    /// Changes credentials for the account given in authInfo to the supplied password.
    /// </summary>
    void UpdateUserCredentials(AuthInfo authInfo, string password);
}
