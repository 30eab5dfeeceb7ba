/*
 * Per-server searcher used by the coordinator: results go to the shared queue passed to the base,
 * and each search it creates is a CrossCameraTrackingSearch.
 */
using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using CommonTools.DataQueue;

public class CrossCameraTrackingSearchServer : ServerSearchBase
{
	private readonly IMultiServerConfigReader _multiServerConfigReader;

	public CrossCameraTrackingSearchServer(FrameDecodingService frameDecodingService,
		IMultiServerConfigReader multiServerConfigReader,
		Guid serverId,
		DataQueue<DataWithReqId> resQueue)
		: base(frameDecodingService, multiServerConfigReader, serverId, resQueue)
	{
		_multiServerConfigReader = multiServerConfigReader;
	}

	protected override CrossCameraSearchBase CreateCrossCameraSearch(InteractiveSearchParams searchParams, Guid serverId)
	{
		// The server is looked up by id on every creation and passed on as returned, with no null
		// check here.
		SecServer server = _multiServerConfigReader.FindServer(serverId);
		return new CrossCameraTrackingSearch(searchParams, server);
	}
}
