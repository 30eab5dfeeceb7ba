/*
 * Search step that starts from one archived frame part and looks for the same object across
 * cameras. The constructor sets both start and end time to the part's timestamp. CreateRequestPart
 * reads the single archived frame at that time, decodes it and extracts its motion object to build
 * the request part. CreateIndexatorParams builds a query with one pattern from the part's index,
 * channel and timestamp. StartSearch hands the rest of the work to a GroupFrameSearcher.
 */
using System;
using System.Collections.Generic;

using Gardalor.Analysis.CrossCameraTracking;

using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;

using Gardalor.NewArchive;

using Gardalor.RealTimeFrameProviding;
using SymeZo;


public class FrameSearchStep : CrossCameraSearchBase
{
    private FramePartLink _framePartLink;
    private readonly ArchiveFramesReceiverFabric _framesExtractorFabric;
    private readonly FrameDecodingService _frameDecodingService;

    public FrameSearchStep(AnalyseSystemFactory analyseSystemFactory, FramePartLink framePartLink, ArchiveFramesReceiverFabric framesExtractorFabric, FrameContext frameContext, FrameDecodingService frameDecodingService)
        : base(analyseSystemFactory, frameContext)
    {
        if (framesExtractorFabric == null)
        {
            throw new ArgumentNullException("archiveFramesReceiverFabric");
        }
        if (frameDecodingService == null)
        {
            throw new ArgumentNullException("frameDecodingService");
        }
        this._framePartLink = framePartLink;
        this._framesExtractorFabric = framesExtractorFabric;
        this._frameDecodingService = frameDecodingService;
        endTime = framePartLink.timestmp;
        startTime = endTime;
    }



    public override bool StartInteractiveSearch(CrossCameraTrackingStepSearchDirection direction, List<ExcludedObject> excludedObjects, List<Guid> notInterruptIterationChannels)
    {
        // CreateIndexatorParams needs the link and its index to build its pattern, so without them
        // the search is refused and false is returned.
        if (_framePartLink == null || _framePartLink.index == null) return false;

        return base.StartInteractiveSearch(direction, excludedObjects, notInterruptIterationChannels);
    }

    protected override FramePartWithReqId CreateRequestPart()
    {
        return CreateRequestPart(this._framePartLink);
    }

    private FramePartWithReqId CreateRequestPart(FramePartLink partLink)
    {
        // A new request id is made on every call.
        var frame = new FramePartWithReqId(Guid.NewGuid(), partLink);

        var frameSource = new ArchiveFrameSource(this._framesExtractorFabric, partLink.srcid, null, null, false);
        var objectExtractor = new MotionObjectExtractor();

        // Requests one frame from the link's source at the link's timestamp; the returned frame
        // part is disposed when this block ends.
        using (var framePart = frameSource.GetNextFrames(true, 1d, false, false, 1, 60000, Guid.Empty, default(SearchTypes), partLink.timestmp, false, false, false))
        {
            // A missing frame, or anything other than a video frame, yields null instead of a
            // request part.
            if (framePart == null || framePart.frame == null || !framePart.frame.FrameWrapper.IsVideoFrame())
            {
                return null;
            }
            else
            {
                using (var decoder = _frameDecodingService.GetSyncDecoder(false))
                {
                    using (var meta = decoder.DecodeVideoFrame(framePart.frame, true))
                    {
                        // The clone is disposed in finally whether or not extraction throws, while
                        // meta is disposed by its own using block.
                        var decoded = meta.Clone();
                        try
                        {

                            // If extraction throws, the error is logged and the part is still
                            // returned, with neither MotionObjectFrame nor SearchStatus set.
                            frame.MotionObjectFrame = objectExtractor.ExtractMotionObjectFrame(decoded, partLink, Constants.MaxSearchDuration);
                            frame.SearchStatus = new ArchiveFramePartResultStatus(partLink.timestmp, false, true, partLink.srcid);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.Error(ex, "Error creating bitmap from decoded frame and frame part link");
                        }
                        finally
                        {
                            decoded.Dispose();
                        }
                    }
                }
            }
        }
        return frame;
    }

    #region CrossCameraSearchBase members

    protected override IndexatorSearchParams CreateIndexatorParams()
    {
        return new IndexatorSearchParams()
        {
            ObjectPatterns =
            {
                new IndexatorPattern(_framePartLink.index)
                {
                    ChannelId = _framePartLink.srcid,
                    TimeStamp = _framePartLink.timestmp
                }
            }
        };
    }
    

    protected override GroupFrameSearcher StartSearch(InteractiveSearchParams pars, IFramePartIndexer dataExtractor, Action<FramePartWithReqId, int> onFramePartReceived, SearchCompletedCallback onComplete, Dictionary<Guid, List<Guid>> searchData)
    {
        // The searcher receives this step's link so that it can drop results that carry the
        // starting part's id.
        return new GroupFrameSearcher(pars, searchSource, OnFramePartFound, onComplete, this._framePartLink, searchData);
    }
    #endregion

}
