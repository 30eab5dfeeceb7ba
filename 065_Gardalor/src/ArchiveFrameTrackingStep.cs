/*
 * Builds the starting point of a cross-camera tracking search from one archived sample. It fetches
 * and decodes the archive frame at the sample's time and extracts the motion object into a seed
 * part. It then turns found parts into indexer patterns and hands the search to a
 * CrossCameraSearchCoordinator, whose found-part callback is OnPartFound. The base class drives
 * these overrides, and StartCrossCameraSearch refuses to start when the sample has no index,
 * because BuildIndexatorParams needs each link's index.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

public class ArchiveFrameTrackingStep : CrossCameraSearchBase2
{
	public ArchiveFrameTrackingStep(
		IEnumerable<Plan> plans,
		SystemFabricAnalyser analyseSystemFabric,
		FramePartLink sample,
		ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
		AnalysisContext settings,
		FrameDecodingService frameDecodingService,
		IMultiServerConfigReader multiServerConfigReader) :
		base(plans, analyseSystemFabric, settings)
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

		_sample = sample;
		_archiveFramesReceiverFabric = archiveFramesReceiverFabric;
		_frameDecodingService = frameDecodingService;
		_multiServerConfigReader = multiServerConfigReader;
		
		// The sample is dereferenced here, so it must be non-null at construction; the current and
		// original dates both start at its timestamp.
		_currentDate = _sample.timestmp;
		_originalDate = _currentDate;
	}

	private readonly FramePartLink _sample;
	private readonly ArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
	private readonly FrameDecodingService _frameDecodingService;
	private readonly IMultiServerConfigReader _multiServerConfigReader;

	public override bool StartCrossCameraSearch(CrossCameraTrackingStepSearchDirection step,
		List<SearchGlobalFilterResultItem> result, List<Guid> restrictions)
	{
		// Returns false without calling the base, so no search starts when there is no sample or
		// no index to build a pattern from.
		if (_sample == null || _sample.index == null)
		{
			return false;
		}
		return base.StartCrossCameraSearch(step, result, restrictions);
	}

	protected override FramePartWithReqId CreateSeedPart()
	{
		return CreateSeedPart(_sample);
	}

	/// <summary>
	/// The seed gets a fresh request id. It returns null when no video frame is found at the link's
	/// time; if decoding or extraction throws, the error is logged and the part is still returned,
	/// without a motion object frame or status.
	/// </summary>
	private FramePartWithReqId CreateSeedPart(FramePartLink link)
	{
		FramePartWithReqId result = new FramePartWithReqId(Guid.NewGuid(), link);
		IArchiveFrameSearch provider = new ArchiveFrameSearch(_archiveFramesReceiverFabric, link.srcid,
			null, null, false);
		MotionObjectExtractor objectExtractor = new MotionObjectExtractor(_frameDecodingService);

		using (ArchiveFramesMessage frame = provider.GetNextFrames(true, 1, false, false,
			       1, 60000, Guid.Empty, SearchTypes.Match,
			       link.timestmp, false, false, false))
		{
			if (frame == null || frame.frame == null || !frame.frame.FrameWrapper.IsVideoFrame())
			{
				return null;
			}
			using (VideoFrameDecoder decoder = _frameDecodingService.GetDecoder(false))
			{
				using (DecodedFrame decodedFrame = decoder.DecodeVideoFrame(frame.frame, true))
				{
					// Extraction works on a clone that the finally block disposes, separately from
					// the decoded frame that its own using block disposes.
					DecodedFrame cloneFrame = decodedFrame.Clone();

					try
					{
						result.MotionObjectFrame =
							objectExtractor.ExtractMotionObjectFrame(
								cloneFrame, link, FrameTimeSettings.Default);
						result.SearchStatus =
							new ArchiveFramePartResultStatus(link.timestmp, false, true, link.srcid);
					}
					catch (Exception exc)
					{
						ErrorReporter.BugTrace(exc, "Error creating bitmap from decoded frame and frame part link");
					}
					finally
					{
						cloneFrame.Dispose();
					}
				}
			}
		}

		return result;
	}

	protected override IndexatorSearchParams BuildIndexatorParams(List<FramePartWithReqId> results)
	{
		IndexatorSearchParams searchParams = new IndexatorSearchParams();
		foreach (FramePartWithReqId frame in results)
		{
			// One pattern per found part, carrying its index, channel and timestamp, all combined
			// under the OnAll condition.
			searchParams.ObjectPatterns.Add(new IndexatorPattern(frame.Link.index)
			{
				ChannelId = frame.Link.srcid,
				TimeStamp = frame.Link.timestmp
			});
		}
		searchParams.SearchCondition = SearchPatternCondition.OnAll;
		return searchParams;
	}

	protected override CrossCameraSearchCoordinator StartSearch(InteractiveSearchParams searchParams, Action<FramePartWithReqId> newFrame, SearchFinishedHandler finished, Dictionary<Guid, List<Guid>> serverChannelsWIthTracking)
	{
		// The coordinator is returned without having sent any request, so StartServerSearches must
		// be called on it. Passing the sample lets it drop the sample itself from the results.
		return new CrossCameraSearchCoordinator(searchParams,
														_frameDecodingService,
														_multiServerConfigReader,
														OnPartFound,
														finished,
														_sample,
														serverChannelsWIthTracking);
	}

}
