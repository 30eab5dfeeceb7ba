using System;

using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;

/// <summary>
/// Serves interactive searches for one server by building a CrossCameraTrackingSearch for each
/// session, using the server configuration looked up by id.
/// </summary>
internal class ServerSearchWorker :
    IServerSearch
{
    readonly IMultiServerConfigReader _multiServerConfigReader;

    public ServerSearchWorker(FrameDecodingService frameDecodingService,
        IMultiServerConfigReader multiServerConfigReader,
        Guid serverId, DataQueue<DataWithReqId> resQueue) :
        base(frameDecodingService, multiServerConfigReader, serverId, resQueue)
    { _multiServerConfigReader = multiServerConfigReader; }

    protected override InteractiveSearchRequestBase CreateSearchSession(InteractiveSearchParams searchParams, Guid serverId)
    {
        // The server is looked up on each session, so configuration read at that moment is what
        // the search receives.
        SecServer server = _multiServerConfigReader.FindServer(serverId);
        return new CrossCameraTrackingSearch(searchParams, server);
    }
}
