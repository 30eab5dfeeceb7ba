/*
 * Searches the archive for frames that match one indexer pattern by filling in the
 * FramePartSearchBase hooks. The constructor sets both the origin and current search time to the
 * pattern's timestamp. The starting frame part is built from the pattern and the sample image, and
 * every search request carries only this one pattern.
 */
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.Services;
using CommonTools.Indexing;
using System;
using System.Collections.Generic;
using System.Windows;

internal class PatternFramePartSearch : FramePartSearchBase
{
	private readonly FrameDecoder _frameDecodingService;

	private readonly IndexatorPattern _pattern;

	private readonly ObjectFrameImage _sampleImage;

	private readonly IMultiServerConfigReader _multiServerConfigReader;

	public PatternFramePartSearch(IEnumerable<Plan> plans, AnalysisFabric analyseSystemFabric, FrameDecoder frameDecodingService, IndexatorPattern pattern, ObjectFrameImage sampleImage, ISearchSettings settings, IMultiServerConfigReader multiServerConfigReader)
		: base(plans, analyseSystemFabric, settings)
	{
		if (multiServerConfigReader == null)
		{
			throw new ArgumentNullException("multiServerConfigReader");
		}
		_frameDecodingService = frameDecodingService;
		_pattern = pattern;
		_sampleImage = sampleImage;
		_multiServerConfigReader = multiServerConfigReader;
		SetOriginTime(pattern.TimeStamp);
		SetCurrentTime(GetOriginTime());
	}

	protected override FramePartWithReqId CreateFramePart()
	{
		return CreateFramePart(_pattern);
	}

	private FramePartWithReqId CreateFramePart(IndexatorPattern pattern)
	{
		// The link covers the whole frame in unit coordinates, from (0,0) with size 1×1, on the
		// pattern's channel and time, and it carries the pattern index.
		FramePartLink link = new FramePartLink(default(Guid), pattern.ChannelId, pattern.TimeStamp, null, new Rect(new Point(0.0, 0.0), new System.Windows.Size(1.0, 1.0)), pattern.Index, FramePartLinkType.Frame);
		// Each call gets a new request id, so repeated calls produce distinct parts.
		return new FramePartWithReqId(Guid.NewGuid(), link)
		{
			MotionObjectFrame = _sampleImage
		};
	}

	protected override IndexatorSearchParams CreateSearchParams(List<FramePartWithReqId> prevCameraLinks)
	{
		// The result depends only on the stored pattern, so every call yields the same
		// single-pattern parameters.
		return new IndexatorSearchParams
		{
			ObjectPatterns = 
			{
				_pattern
			}
		};
	}

	protected override IndexatorSearchOperation CreateSearchOperation(InteractiveSearchParams nextParams, Action<FramePartWithReqId> callback, SearchContext linkedAreas, Dictionary<Guid, List<Guid>> serversChannels)
	{
		// Found parts are routed to the base class's OnFramePartFound handler.
		return new IndexatorSearchOperation(nextParams, _frameDecodingService, _multiServerConfigReader, OnFramePartFound, linkedAreas, null, serversChannels);
	}
}
