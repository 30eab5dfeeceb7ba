/*
 * Builds a motion search around one sample frame part, as a set of overrides of
 * FramePartSearchBase. The constructor checks its dependencies and centres the search window on
 * the sample's timestamp. CanSearch refuses to run without a sample index. CreateFramePart reads
 * and decodes the archived video frame at the sample time and extracts a motion object bitmap from
 * it. BuildSearchParams turns each sample into an index pattern, and CreateSearchTask passes the
 * settings, decoder, config reader and sample to a decoding-and-merging loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

internal class MotionPartSearch : FramePartSearchBase
{
	private readonly FramePartLink _framePartLink;
	private readonly ArchiveReceiverFabric _FramesReceiverFabric;
	private readonly FrameDecoder _frameDecodingService;
	private readonly IMultiServerConfigReader _multiServerConfigReader;

	public MotionPartSearch(IEnumerable<Plan> plans, AnalysisFabric analyseSystemFabric, FramePartLink sample, ArchiveReceiverFabric archiveFramesReceiverFabric, ISearchSettings settings, FrameDecoder frameDecodingService, IMultiServerConfigReader multiServerConfigReader)
		: base(plans, analyseSystemFabric, settings)
	{
		if (archiveFramesReceiverFabric == null)
		{
			throw new ArgumentNullException(nameof(archiveFramesReceiverFabric));
		}
		if (frameDecodingService == null)
		{
			throw new ArgumentNullException(nameof(frameDecodingService));
		}
		if (multiServerConfigReader == null)
		{
			throw new ArgumentNullException(nameof(multiServerConfigReader));
		}

		_framePartLink = sample;
		_FramesReceiverFabric = archiveFramesReceiverFabric;
		_frameDecodingService = frameDecodingService;
		_multiServerConfigReader = multiServerConfigReader;
		// The window spans half of HalfWindow on each side of the sample, so its total width
		// equals HalfWindow; for example, a 10 s HalfWindow gives sample time minus 5 s to plus 5
		// s.
		SetTimeStampFrom(sample.timestmp - TimeSpan.FromSeconds(SearchConstants.HalfWindow.TotalSeconds*0.5));
		SetTimeStampTill(sample.timestmp + TimeSpan.FromSeconds(SearchConstants.HalfWindow.TotalSeconds*0.5));
	}

	public override bool CanSearch(DateTime from, DateTime till, List<PlanNode> nodes, List<Guid> plans)
	{
		if (_framePartLink == null || _framePartLink.index == null)
		{
			return false; //We cannot search without sample
		}

		// With a usable sample, the range, node and plan checks of the base class decide.
		return base.CanSearch(from, till, nodes, plans);
	}

	protected override FramePartWithReqId CreateFramePart()
	{
		return CreateFramePart(_framePartLink);
	}

	/// <summary>
	/// Returns null when no video frame is found at the link's timestamp. If bitmap extraction
	/// throws, the error is logged and the part is still returned, with a fresh request id but no
	/// MotionObjectFrame or SearchStatus.
	/// </summary>
	private FramePartWithReqId CreateFramePart(FramePartLink framePartLink)
	{
		var framePartWithReqId = new FramePartWithReqId(Guid.NewGuid(), framePartLink);
		FrameRetriever receivFabric = new FrameQuery(_FramesReceiverFabric, framePartLink.srcid, null, null, false);
		var objectFramesReceiver = new MotionObjectExtractor(_frameDecodingService);

		using (var frameResult = receivFabric.GetNextFrames(
		true, 1, 
		false, false, 1, 60000, Guid.Empty, SearchTypes.Universal,  framePartLink.timestmp, false, false, false))
		{
			// A missing or non-video frame yields no part at all, rather than a part without a
			// bitmap.
			if (frameResult == null || frameResult.frame == null || !frameResult.frame.FrameWrapper.IsVideoFrame())
			{
				return null;
			}

			using (var decoder = _frameDecodingService.NewVideoFrameDecoder(false))				
			using (var decodedFrame = decoder.DecodeVideoFrame(frameResult.frame, true))
			{
				// Once ownership is taken, the bitmap no longer belongs to decodedFrame, so this
				// method disposes it in the finally block whether extraction succeeds or fails.
				var bitmapFrame = decodedFrame.TakeBitmapOwnership();

				try
				{
					framePartWithReqId.MotionObjectFrame = objectFramesReceiver.CreateFrameBitmap(bitmapFrame, framePartLink, SearchConstants.DefaultExtractionMode);
					// SearchStatus is set only after extraction succeeds, so a part without it
					// marks a failed extraction.
					framePartWithReqId.SearchStatus = new ArchiveFramePartResultStatus(framePartLink.timestmp, false, true, framePartLink.srcid);
				}
				catch (Exception e)
				{
					ErrorLogger.LogException(e, "Error creating bitmap from decoded frame and frame part link");
				}
				finally
				{
					bitmapFrame.Dispose();
				}
			}
		}
		return framePartWithReqId;
	}

	protected override IndexatorSearchParams BuildSearchParams(List<FramePartWithReqId> sampleFrames)
	{
		var searchParams = new IndexatorSearchParams();

		foreach (var framePart in sampleFrames)
		{
			// Each sample becomes one pattern that carries its index together with the channel and
			// timestamp it came from.
			searchParams.ObjectPatterns.Add(new IndexatorPattern(framePart.Link.index) { ChannelId = framePart.Link.srcid, TimeStamp = framePart.Link.timestmp });
		}
		searchParams.SearchCondition = SearchPatternCondition.AtLeastOne;

		return searchParams;
	}

	protected override IndexatorDecodingAndMergingLoop CreateSearchTask(InteractiveSearchParams searchParams, Action<FramePartWithReqId> sendFramePart, SearchContext statusTracker, Dictionary<Guid, List<Guid>> requestId2Guids)
	{
		// The loop is given the sample link and the request id map along with base.SendFramePart.
		return new IndexatorDecodingAndMergingLoop(searchParams, _frameDecodingService, _multiServerConfigReader, base.SendFramePart, statusTracker, _framePartLink, requestId2Guids);
	}
}
