/*
 * Runs one step of a cross-camera search that starts from a stored indexator pattern. The
 * constructor sets both the start and end of the search window to the pattern's timestamp. The
 * overrides give the base search what it needs: a request part that carries the motion-object
 * frame, indexator parameters holding only this pattern, and the group searcher.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using System.Windows;

public class IndexatorPatternSearchStep : CrossCameraSearchBase
{
    readonly IndexatorPattern _indexatorPattern;
    readonly DecodedBitmap _motionObjectFrame;

    public IndexatorPatternSearchStep(AnalyseSystemFactory analyseSystemFactory, IndexatorPattern indexatorPattern, DecodedBitmap motionObjectFrame, FrameContext frameContext) : base(analyseSystemFactory, frameContext)
    {
        _indexatorPattern = indexatorPattern;
        _motionObjectFrame = motionObjectFrame;
        endTime = indexatorPattern.TimeStamp;
        startTime = endTime;
    }

    public override bool StartInteractiveSearch(CrossCameraTrackingStepSearchDirection direction, List<ExcludedObject> results, List<Guid> notTakenResults)
    {
        // Without a pattern there is nothing to search for, so the step reports that no search
        // started instead of calling the base.
        if (_indexatorPattern == null) return false;
        return base.StartInteractiveSearch(direction, results, notTakenResults);
    }

    protected override FramePartWithReqId CreateRequestPart()
    {
        return CreateRequestPart(_indexatorPattern);
    }

    FramePartWithReqId CreateRequestPart(IndexatorPattern indexatorPattern)
    {
        var framePartLink = new FramePartLink(Guid.Empty, indexatorPattern.ChannelId, indexatorPattern.TimeStamp, null, new Rect(new Point(0, 0), new Size(1, 1)), indexatorPattern.Index);
        // A new Guid on each call gives every request part its own request id.
        var framePattern = new FramePartWithReqId(Guid.NewGuid(), framePartLink) { MotionObjectFrame = _motionObjectFrame };
        return framePattern;
    }

    protected override IndexatorSearchParams CreateIndexatorParams()
    {
        return new IndexatorSearchParams { ObjectPatterns = { _indexatorPattern } };
    }

    protected override GroupFrameSearcher StartSearch(
        InteractiveSearchParams searchParams,
        IFramePartIndexer framePartIndexer,
        Action<FramePartWithReqId, int> analyze,
        SearchCompletedCallback searchCompletedCallback,
        Dictionary<Guid, List<Guid>> newBackReqIdsToChannelIds)
    {
        // Found parts go to OnFramePartFound, and the base's searchSource is used as the source.
        return new GroupFrameSearcher(searchParams, searchSource, new Action<FramePartWithReqId, int>(OnFramePartFound), searchCompletedCallback, null, newBackReqIdsToChannelIds);
    }
}
