/*
 * Service that lists a channel's remote archive sources and tests whether given server URLs are
 * unregistered, both using credentials.
 */
using Gardalor;
using Gardalor.ClientServer;
using System;
using System.Collections.Generic;

public interface IServerConnectionService : IService
{
    List<RemoteArchiveInfo> GetArchiveSources(Guid channelId, AuthInfo authInfo);
    bool IsUnregisteredServer(ServerUrls serverUrls, AuthInfo authInfo);
}
