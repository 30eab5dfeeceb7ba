/*
 * Declares the write side of configuration storage. It has per-server setters for license,
 * address, credentials, status, network and platform information, label and file data. It also has
 * operations on the whole config, such as saving it, resetting it, attaching another system's
 * config, and detaching or removing a server.
 */
using System;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;

internal interface IServerConfigWriter
{
    void SaveServerLicense(LicParams param, Guid serverId);
    void AttachSystemAndSaveConfig(CommonConfig attachableConfig, User executingUser);
    void RemoveServerConfig(Guid serverId);
    void ResetServersConfig();
    void DetachServer(Guid serverId);
    void SaveServerAddress(Guid serverId, string address);
    void SaveServerCredentials(Guid serverId, string credentials);
    void SaveServerStatus(Guid serverId, ServerAvailabilityStatus status);
    void SaveServerNetworkInfo(Guid changedServerId, ServerNetworkInfo serverNetworkInfo);
    void SaveServerPlatformInformation(Guid changedServerId, PlatformInformation platformInformation);
    void SaveConfig(CommonConfig newConfig);
    void SaveServerFile(byte[] fileData, Guid serverId);
    void SaveVideowallConfig(VideowallConfig videowallConfig);
    void SaveServerLabel(string label, Guid serverId);
    /// <summary>
    /// The only member keyed by AuthInfo rather than by a server id.
    /// </summary>
    void SaveUserData(AuthInfo authInfo, string data);
}
