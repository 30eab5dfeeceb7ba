/*
 * Service contract to fetch a channel's archive fragments and to test a URL's availability, each
 * with authentication info.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;

public interface IRemoteArchivesHelper : IService
{
    List<ArchiveFragment> GetFragments(System.Guid channelId, AuthInfo authInfo);
    bool IsUrlAvailable(string url, AuthInfo authInfo);
}
