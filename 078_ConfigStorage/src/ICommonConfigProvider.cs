/*
 * Declares read-only access to the shared configuration and related server data. It covers storage
 * status, per-server license bytes and attachment status, the videowall layout, the time label and
 * remote-client information. GetConfigForConfigure is the only member that takes caller
 * credentials.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.ClientServer.RemoteClientControl;
using ConfigStorage.Common;

internal interface ICommonConfigProvider
{
    CommonConfig GetConfig();

    TimedServersConnectionsInfo GetTimedServersConnectionsInfo();

    StorageStatus GetStorageStatus();

    byte[] GetServerLicenseData(Guid serverId);

    /// <summary>
    /// The result is a new list built from the given server ids, so callers should use the returned
    /// list rather than expect their argument to change.
    /// </summary>
    List<Guid> FilterServerIds(List<Guid> serverIds);

    CommonConfigInfo GetCommonConfigInfo();

    VideowallConfig GetVideowallConfig();

    ServerAttachmentStatus GetServerAttachmentStatus(Guid serverId);

    DateTimeLabel GetDateTimeLabel();

    SystemRemoteClientsInfo GetRemoteClientsInfo();

    byte[] GetRawLicense();

    CommonConfig GetConfigForConfigure(Gardalor.AuthInfo authInfo);
}
