/*
 * Builds display summaries of found frame links and runs a cross-camera search seeded from one
 * indexator pattern. FrameLinkSummary copies a found link's index entry and color distance, and
 * formats a group label. PatternFrameSearch keeps the pattern, the sample image and its services.
 * It narrows the search window to the pattern's timestamp and turns the pattern into the seed
 * part. It also passes the pattern as the sole object pattern in the indexator parameters, and
 * starts a coordinator whose results go to the inherited OnPartFound handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.Imaging;
using Common;
using Localization;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

internal class FrameLinkSummary : FrameSummaryBase
{
    internal FrameLinkSummary(FramePartWithReqId frame)
    {
        IndexEntry = FrameDecoderFactory.GetInstance().GetIndexEntry(frame.Link.index);
        ColorDistance = frame.Link.ColorDistance;
        // An ungrouped link, with an empty GroupId, gets an empty label and the constructor stops
        // here.
        if (frame.Link.GroupId == Guid.Empty)
        {
            GroupLabel = String.Empty;
            return;
        }
        // For member 2 of 5 the label reads "2/5: " followed by the group id, a line break and
        // then the link id.
        GroupLabel =
            frame.Link.GroupMemberNumber + "/" + frame.Link.GroupMemberCount + ": " +
            frame.Link.GroupId + Environment.NewLine +
            frame.Link.id;
    }

    public FrameIndexEntry IndexEntry { get; private set; }
    public double ColorDistance { get; private set; }
    public string GroupLabel { get; private set; }
}

public class PatternFrameSearch : CrossCameraSearchBase2
{
    private readonly FrameDecodingService _frameDecodingService;
    private readonly IndexatorPattern _pattern;
    private readonly Frame _sampleImage;
    private readonly IMultiServerConfigReader _multiServerConfigReader;

    public PatternFrameSearch(IEnumerable<Plan> plans, SystemFabricAnalyser analyseSystemFabric,
        FrameDecodingService frameDecodingService, IndexatorPattern pattern, Frame sampleImage,
        AnalysisContext settings, IMultiServerConfigReader multiServerConfigReader)
        : base(plans, analyseSystemFabric, settings)
    {
        // The config reader is required, while the pattern may be null; a null pattern is handled
        // below and in StartCrossCameraSearch.
        if (multiServerConfigReader == null)
        {
            throw new ArgumentNullException("multiServerConfigReader");
        }

        _frameDecodingService = frameDecodingService;
        _pattern = pattern;
        _sampleImage = sampleImage;
        _multiServerConfigReader = multiServerConfigReader;
        // Without a pattern StartTime keeps its existing value, and in either case EndTime equals
        // StartTime, so the window is a single instant.
        if (pattern != null)
        {
            StartTime = pattern.TimeStamp;
        }
        EndTime = StartTime;
    }

    public override bool StartCrossCameraSearch(CrossCameraTrackingStepSearchDirection direction,
        List<CrossCameraTrackingTag> currentPath,
        List<Guid> planLayerIds)
    {
        // With no pattern there is nothing to seed from, so the search is not started and false is
        // returned.
        if (_pattern == null)
        {
            return
                false;
        }
        return base.StartCrossCameraSearch(direction, currentPath, planLayerIds);
    }

    protected override FramePartWithReqId CreateSeedPart()
    {
        return CreateSeedPart(_pattern);
    }

    private FramePartWithReqId CreateSeedPart(IndexatorPattern frame)
    {
        // The seed link takes the pattern's channel, timestamp and index, with an empty group id
        // and a 1x1 rectangle at the origin.
        var frameLink = new FramePartLink(Guid.Empty, frame.ChannelId,
            frame.TimeStamp, null, new Rect(new Point(0, 0), new Size(1, 1)), frame.Index);
        // Each call makes a fresh request id and attaches the sample image as the seed's
        // MotionObjectFrame.
        return new FramePartWithReqId(Guid.NewGuid(), frameLink)
        {
            MotionObjectFrame = _sampleImage
        };
    }

    protected override IndexatorSearchParams BuildIndexatorParams(
        List<FramePartWithReqId> initialStep)
    {
        return new IndexatorSearchParams
        {
            ObjectPatterns = {_pattern},
        };
    }

    protected override CrossCameraSearchCoordinator StartSearch(
        InteractiveSearchParams pars,
        Action<FramePartWithReqId> getFrameResult, CrossCameraTrackingTask task,
        Dictionary<Guid, List<Guid>> layerOwners)
    {
        // Found parts are routed to the inherited OnPartFound handler.
        return new CrossCameraSearchCoordinator(pars, _frameDecodingService, _multiServerConfigReader,
            OnPartFound, task,
            null, layerOwners);
    }
}
