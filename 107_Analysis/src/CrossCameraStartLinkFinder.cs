/*
 * Finds person detections in archived video that can serve as starting points for cross-camera
 * tracking, given a channel and a moment. GetCrossCameraLinks reads the archived frame nearest
 * that moment and builds a motion map from stored unclassified frame-part links around it, or over
 * the whole frame when there are none. It then runs motion detection and indexing at growing frame
 * sizes until objects appear, and filters the new links by the channel's perspective model and by
 * object size bounds. FindNearestIndexedLinks and the step helpers instead query links already
 * stored in the archive inside time windows and keep those with human patterns. The size bounds
 * are instance fields that GetCrossCameraLinks overwrites from the channel config before it
 * filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal partial class CrossCameraStartLinkFinder
{
    /// <summary>
    /// Retry sizes for ReindexNearestFrame: after the first pass at the normalized size, each empty
    /// pass resizes to BaseWidth x BaseHeight times the current scale, then adds ScaleStep. The
    /// loop allows one pass past MaxScale, so at most four passes run: normalized, 480x360, 640x480
    /// and 800x600.
    /// </summary>
    private static readonly double ScaleStep = 0.5;
    private static readonly double MaxScale = 2.5;
    private static readonly double InitialScale = 1.5;
    /// <summary>
    /// Target size for normalization: a frame is divided by the smaller of its width/320 and
    /// height/240 ratios, so one side matches the base and the other is at least as large.
    /// </summary>
    private static readonly double BaseWidth = 320;
    private static readonly double BaseHeight = 240;
    /// <summary>
    /// Size bounds read by HasAcceptableSize, compared against PositionF; the defaults accept any
    /// height and width from 0 to 1. They are shared instance state, so a config loaded for one
    /// channel stays in effect for later calls that find no config.
    /// </summary>
    private double _minObjectHeight;
    private double _minObjectWidth;
    private double _maxObjectHeight = 1;
    private double _maxObjectWidth = 1;
    /// <summary>
    /// Used only by TryReadNearestFrame, which creates a new archive events reader from it on every
    /// frame lookup.
    /// </summary>
    private readonly ClientNetworkSystemFabric _archiveEventsReaderFactory;
    /// <summary>
    /// Supplies per-channel definitions: the object size limits read in GetCrossCameraLinks and the
    /// perspective settings read in FilterByPerspective.
    /// </summary>
    private readonly Gardalor.Config.IChannelsConfigReader _channelsConfigReader;

    /// <summary>
    /// Both dependencies are required; a null for either throws ArgumentNullException before any
    /// field is assigned.
    /// </summary>
    public CrossCameraStartLinkFinder(ClientNetworkSystemFabric archiveEventsReaderFactory,
                                      Gardalor.Config.IChannelsConfigReader channelsConfigReader)
    {
        if (archiveEventsReaderFactory == null)
            throw new ArgumentNullException(nameof(archiveEventsReaderFactory));
        if (channelsConfigReader == null)
            throw new ArgumentNullException(nameof(channelsConfigReader));

        _archiveEventsReaderFactory = archiveEventsReaderFactory;
        _channelsConfigReader = channelsConfigReader;
    }

    /// <summary>
    /// Re-indexes the frame nearest parameters.OriginalFrameUtcTime and keeps only links that pass
    /// HasAcceptableSize, possibly an empty list. If re-indexing throws, the error is logged and
    /// null is returned. If only the size filter throws, the list is returned unfiltered, because
    /// it was already assigned.
    /// </summary>
    public List<Gardalor.Archiving.FramePartLink> GetCrossCameraLinks(Gardalor.Archiving.ArchiveSource reader,
                                                                    Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartParameters parameters)
    {
        List<Gardalor.Archiving.FramePartLink> framePartLinks = null;

        var channelId = parameters.ChannelId;

        var originalFrameUtcTime = parameters.OriginalFrameUtcTime;

        var searchDirection = parameters.SearchDirection;
        if (_channelsConfigReader.ConfigExists)
        {
            var config = _channelsConfigReader.FindChannelConfig(channelId)?.ChDef;
            if (config != null)
            {
                // Upper limits are raised by 20% and lower limits cut by 20%; for example,
                // MaxIxObjHeight 0.5 and MinIxObjHeight 0.1 give an accepted height range of 0.08
                // to 0.6.
                _maxObjectHeight = (config.MaxIxObjHeight*1.2);
                _maxObjectWidth = (config.MaxIxObjWidth*1.2);
                _minObjectHeight = (config.MinIxObjHeight*0.8);
                _minObjectWidth = (config.MinIxObjWidth*0.8);
            }
        }

        var isStart = parameters.IsStart;
        // Left and Right are both turned into Both, and ToArchiveSearchDirection maps Both and
        // unknown values to Nearest, so the frame lookup here always asks for the nearest frame
        // whatever direction the caller passed.
        switch (searchDirection)
        {
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right:
                searchDirection = Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Both;
                break;
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left:
                searchDirection = Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Both;
                break;
        }

        try
        {
            Gardalor.Analysis.MotionMap motionMap;
            // The motion map returned through out is not used by this method.
            framePartLinks = FindFramePartLinksFromPreviouslyIndexedFrame(out motionMap,
                                                                           reader,
                                                                           channelId,
                                                                           ref originalFrameUtcTime,
                                                                           searchDirection,
                                                                           isStart);

            framePartLinks = framePartLinks.Where(HasAcceptableSize).ToList();
        }
        catch (System.Exception ex)
        {
            ErrorLogger.LogError("Ошибка при повторном переиндексировании кадра" + ex);
        }
        return framePartLinks;
    }

    /// <summary>
    /// Searches stored links of one channel in a window placed around the timestamp by direction
    /// and timeShift. Returns null when the archive finds nothing or an exception is logged, an
    /// empty list when none of the links has a human pattern, and otherwise the human links. When
    /// more than one human link remains, the list is passed through KeepNearestLinks.
    /// </summary>
    public List<Gardalor.Archiving.FramePartLink> FindNearestIndexedLinks(Gardalor.Archiving.ArchiveSource reader,
                                                                        System.Guid channelId, System.DateTime timestamp,
                                                                        Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection direction, TimeSpan timeShift)
    {
        try
        {
            // With timestamp t and shift 10 s, the window is t−10 s to t for Left, t to t+10 s for
            // Right, and t−10 s to t+10 s for Both.
            var startTime = GetSearchStart(timestamp, direction, timeShift);
            var finishTime = GetSearchFinish(timestamp, direction, timeShift);

            var searchParams = CreateSearchParams(new List<System.Guid> { channelId }, startTime, finishTime, direction);

            var channelIds = new List<System.Guid> { channelId };

            List<Gardalor.Archiving.FramePartLink> foundFpLinks;
            var foundCount = reader.GetPortion(channelIds,
                                          searchParams,
                                          Gardalor.NewArchive.ArchiveTypes.FramePartLink,
                                          out foundFpLinks);
            // A zero count returns null rather than an empty list, which lets callers tell
            // "nothing stored" apart from "nothing human".
            if (foundCount == 0)
            {
                return null;
            }

            KeepHumanLinks(ref foundFpLinks);
            if (foundFpLinks.Count == 0)
                return foundFpLinks;
            // A single surviving link is returned without calling KeepNearestLinks.
            if (foundFpLinks.Count == 1)
                return foundFpLinks;

            KeepNearestLinks(timestamp, ref foundFpLinks);

            return foundFpLinks;
        }
        catch (System.Exception ex)
        {
            ErrorLogger.LogException(ex, 
                "Ошибка при поиске, ближайшего к задаваемой ссылке, кадра с проиндексированными объектами.");
            return null;
        }
    }


    /// <summary>
    /// Left and Both move the start back by the shift; Right and any other value start at the
    /// timestamp itself.
    /// </summary>
    private DateTime GetSearchStart(DateTime reliableTimesampl, Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection direction, TimeSpan shift)
    {
        switch(direction)
        {
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right:
                return reliableTimesampl;
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left:
                return reliableTimesampl - shift;
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Both:
                return reliableTimesampl - shift;
            default:
                return reliableTimesampl;
        }
    }

    /// <summary>
    /// Right and Both move the finish forward by the shift; Left and any other value end at the
    /// timestamp itself.
    /// </summary>
    private DateTime GetSearchFinish(DateTime reliableTimestamp, Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection direction, TimeSpan shift)
    {
        switch (direction)
        {
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right:
                return reliableTimestamp + shift;
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left:
                return reliableTimestamp;
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Both:
                return reliableTimestamp + shift;
            default:
                return reliableTimestamp;
        }
    }

    /// <summary>
    /// Passes straight through to ReindexNearestFrame. The time is passed by ref but never
    /// reassigned, so callers' time variables keep their values.
    /// </summary>
    private List<Gardalor.Archiving.FramePartLink> FindFramePartLinksFromPreviouslyIndexedFrame(out Gardalor.Analysis.MotionMap motionMap, Gardalor.Archiving.ArchiveSource reader,
                                                                                              System.Guid channelId, ref DateTime originalFrameUtcTime, 
                                                                                              Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection searchDirection,
                                                                                              bool isStart)
    {
        return ReindexNearestFrame(out motionMap, reader, channelId, originalFrameUtcTime, searchDirection, isStart);
    }

    /// <summary>
    /// Reads the nearest frame, picks the regions to analyse, normalizes the frame size and indexes
    /// it, enlarging the image on each empty pass, then applies the perspective filter. If the
    /// frame cannot be read it returns an empty list, never null, and motionMap stays null.
    /// </summary>
    private List<Gardalor.Archiving.FramePartLink> ReindexNearestFrame(out Gardalor.Analysis.MotionMap motionMap, Gardalor.Archiving.ArchiveSource reader,
                                                                     Guid channelId, DateTime originalFrameUtcTime,
                                                                     Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection searchDirection,
                                                                     bool isStart)
    {
        var group = new List<Gardalor.Archiving.FramePartLink>();

        motionMap = null;

        DateTime result;
        Gardalor.ImageData imageData;
        if(!TryReadNearestFrame(channelId, originalFrameUtcTime, searchDirection, out result, out imageData))
        {
            return group;
        }
        

        // The link-based map is built at the frame's original size, before any resize below.
        var hasLinkRegions = TryBuildMotionMapFromLinks(reader, channelId, isStart, result, imageData.Size, out motionMap);

        // For a 1920x1080 frame the ratios are 6 and 4.5; the smaller, 4.5, gives a normalized
        // size of 427x240 after rounding.
        var scaleTemp = Math.Min(imageData.Size.Width/BaseWidth, imageData.Size.Height/BaseHeight);

        var tempWidth = (int)Math.Round(imageData.Size.Width / scaleTemp);
        var tempHeight = (int)Math.Round(imageData.Size.Height / scaleTemp);
        var size = new System.Drawing.Size(tempWidth, tempHeight);

        imageData = ImageScaler.Resize(imageData, size, Gardalor.IppScaleQuality.Linear);

        var scale = InitialScale;
        // With the constants above, scale takes the values 1.5, 2.0, 2.5 and 3.0. The pass at 3.0
        // still runs, and its scale > MaxScale check then ends the loop.
        while (scale <= MaxScale + ScaleStep)
        {
            if (!hasLinkRegions)
            {
                // When no stored link regions exist, the map is rebuilt on every pass as one
                // region covering the whole normalized tempWidth x tempHeight frame.
                motionMap = MotionMapFactory.CreateFromRegions(tempWidth, 
                                                           tempHeight, 
                                                           new List<System.Windows.Rect>
                                                        {
                                                           new System.Windows.Rect(new System.Windows.Size(tempWidth, tempHeight))
                                                        }, 1, 1);
            }

            // IndexFrame appends to group, and any non-empty group ends the search at the current
            // size.
            IndexFrame(motionMap, channelId, isStart, imageData, result, group);

            if (group.Count > 0)
            {
                break;
            }
            else
            {
                if (scale > MaxScale)
                {
                    break;
                }
                // Retry sizes are fixed multiples of 320x240 whatever the frame's aspect ratio,
                // and each resize starts from the previous resized copy.
                size = new System.Drawing.Size((int)(BaseWidth*scale), 
                                               (int)(BaseHeight*scale));

                imageData = ImageScaler.Resize(imageData, size, Gardalor.IppScaleQuality.Linear);
                scale = scale + ScaleStep;
            }
        }
        // The final motionMap serves as the calibration map; FilterByPerspective does nothing when
        // it is null.
        FilterByPerspective(ref group, channelId, motionMap);
        return group;
    }

    /// <summary>
    /// Runs motion detection on the image inside a scoped analysis context. Only when detection
    /// finds objects does it index the detector's output image and append the resulting links to
    /// group. The scope is disposed when the method returns.
    /// </summary>
    private void IndexFrame(Gardalor.Analysis.MotionMap motionMap, Guid channelId, bool isStart, Gardalor.ImageData imageData, DateTime retrievedFrameReferenceUtcTime, List<Gardalor.Archiving.FramePartLink> group)
    {
        using (var analysisFactory = IndexSerializer.GetInstance().CreateAnalysisScope())
        {
            // Start searches use an activation threshold of −0.5 and all others −0.6.
            var indexator = new CascadeSettingsBase
            {
                ChannelId = Guid.Empty,
                ObjectActivationThreshold = isStart ? -0.5 : -0.6
            };
            analysisFactory.SetParameters(indexator);

            Gardalor.ImageData _temp;
            // The image passed on to indexing is the one DetectMotion returns through out, not the
            // input image.
            var _previousMotionMap = analysisFactory.DetectMotion(imageData, motionMap, out _temp);

            if (_previousMotionMap.motionObjects.Count > 0)
            {
                // The settings turn off StoreResult, TrackObjects and UpdateBackground for this
                // pass.
                var settings = new Gardalor.Analysis.FrameSettings
                {
                    StoreResult = false,
                    TrackObjects = false,
                    UpdateBackground = false
                };
                analysisFactory.IndexFrame(_temp, _previousMotionMap, null, settings);

                CollectFramePartLinks(channelId, retrievedFrameReferenceUtcTime, group, _previousMotionMap);
            }
        }
    }

    /// <summary>
    /// Turns each motion object into at most one link, stamped with the frame time, a new Guid and
    /// the object's relative rectangle. An object is skipped when its description, its index or the
    /// link's serialized index is null.
    /// </summary>
    private void CollectFramePartLinks(Guid channelId, DateTime timestamp, List<Gardalor.Archiving.FramePartLink> group, Gardalor.Analysis.MotionMap motionMap)
    {
        var tempObjCount = motionMap.motionObjects.Count;
        for (var k = 0; k < tempObjCount; k++)
        {
            var rect = motionMap.motionObjects[k].GetRelativeResponse();
            // The explicit cast throws InvalidCastException if a description of another type is
            // present.
            var objDesc = (Gardalor.Analysis.ObjectIndexing.MotionObjectDescription)motionMap.motionObjects[k].ObjectDescription;
            if (objDesc != null)
            {
                var index = objDesc.GetIndex();
                if (index != null)
                {
                    var framePartLink = new Gardalor.Archiving.FramePartLink(Guid.NewGuid(),
                                                                           channelId,
                                                                           timestamp,
                                                                           null,
                                                                           rect,
                                                                           index.SerializeWithId());
                    if (framePartLink.index != null)
                    {
                        group.Add(framePartLink);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Looks up the archived frame nearest the requested time in the mapped direction. frameTime is
    /// set even on failure and falls back to the requested time when the reader supplies no
    /// timestamp. On success the pixel data, size and stride are wrapped in an ImageData.
    /// </summary>
    private bool TryReadNearestFrame(Guid channelId, DateTime originalFrameUtcTime, Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection searchDirection,
                                     out DateTime frameTime, out Gardalor.ImageData imageData)
    {
        var reader = _archiveEventsReaderFactory.CreateArchiveEventsReader();

        var direction = ToArchiveSearchDirection(searchDirection);

        var result = reader.FindVideoFrameNearest(channelId, originalFrameUtcTime, out int width, 
                                                   out int height, out int stride, out int channelFormat, 
                                                   out byte[] data,
                                                   out DateTime? d_nullable,
                                                   direction); 
                                                 
        d_nullable = d_nullable ?? originalFrameUtcTime;
        frameTime = (DateTime)d_nullable;
        if (!result)
        {
            imageData = null;
            return false;
        }

        imageData = new Gardalor.ImageData()
        {
            Data = data,
            Size = new System.Drawing.Size(width, height),
            Stride = stride
        };

        return true;
    }

    /// <summary>
    /// Both and any unrecognised value map to Nearest, Left maps to Prev and Right maps to Next.
    /// </summary>
    private Gardalor.Archiving.FrameSearchDirection ToArchiveSearchDirection(Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection direction)
    {
        switch(direction)
        {
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Both:
                return Gardalor.Archiving.FrameSearchDirection.Nearest;
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left:
                return Gardalor.Archiving.FrameSearchDirection.Prev;
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right:
                return Gardalor.Archiving.FrameSearchDirection.Next;
            default:
                return Gardalor.Archiving.FrameSearchDirection.Nearest;
        }
    }

    /// <summary>
    /// Queries stored links within ±NeighbourhoodInterval of the frame time, keeps those without a
    /// pattern, then narrows them with KeepLinksOfNearestFrame. Their positions become motion-map
    /// regions at the given size, with inflation 1 for start searches and 1.1 otherwise. Returns
    /// false with a null map when no link remains.
    /// </summary>
    private bool TryBuildMotionMapFromLinks(Gardalor.Archiving.ArchiveSource reader, Guid channelId, bool isStart, DateTime frRefUtcT, System.Drawing.Size size, out Gardalor.Analysis.MotionMap motionMap)
    {
        motionMap = null;

        List<Gardalor.Archiving.FramePartLink> fp_links;
        var channelIds = new List<System.Guid>() { channelId };
        var timespan = GroupingConstants.NeighbourhoodInterval;

        var startTime = frRefUtcT - timespan;
        var finishTime = frRefUtcT + timespan;

        // Right only sets the search to run forward; the window itself is symmetric around the
        // frame time.
        var searchParams = CreateSearchParams(channelIds, startTime, finishTime, Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right);
        reader.GetPortion(channelIds,
                           searchParams,
                           Gardalor.NewArchive.ArchiveTypes.FramePartLink,
                           out fp_links);
        
        KeepUnclassifiedLinks(ref fp_links);
        KeepLinksOfNearestFrame(frRefUtcT, ref fp_links);

        if (fp_links != null && fp_links.Count > 0)
        {
            var selectedIndexes = fp_links.Select(framePartLink => framePartLink.position).ToList();
            var appropriateInflation = isStart ? 1 : 1.1;
            motionMap = MotionMapFactory.CreateFromRegions(size.Width, size.Height, selectedIndexes, 1, appropriateInflation);
        }

        if (motionMap == null)
        {
            return false;
        }

        return true;
    }

    private bool TryFindLinksAtStep(Gardalor.Archiving.ArchiveSource reader, System.Guid channelId, DateTime timestamp, int step, Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection direction, out List<Gardalor.Archiving.FramePartLink> links)
    {
        links = null;
        double offsetSteps = 0.0;
        // offsetSteps is 2^0 + ... + 2^step = 2^(step+1) - 1, and window is 2^(step+1) search steps.
        // For step 0, the reference points sit ±1 step away and cover 2 steps. For step 2, they
        // sit ±7 steps away and cover 8 steps. Each step's window therefore begins where the
        // previous one ended.
        for (var j = 0; j <= step; j++)
        {
            offsetSteps += Math.Pow(2.0, j);
        }

        var offset = TimeSpan.FromSeconds(GroupingConstants.SearchStep.TotalSeconds*offsetSteps);
        var backwardRefTime = timestamp.Subtract(offset);
        var forwardRefTime = timestamp.Add(offset);

        double windowSteps = Math.Pow(2.0, step + 1);

        var window = TimeSpan.FromSeconds(GroupingConstants.SearchStep.TotalSeconds*windowSteps);

        // Directions other than Both, Right and Left return false and leave links null.
        switch (direction)
        {
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Both:
                // At step 0 with search step s, the backward query runs Left from t−s over 2s,
                // covering t−3s to t−s, and the forward query covers t+s to t+3s; at step 1 they
                // cover t−7s to t−3s and t+3s to t+7s.
                return TryFindLinksBothDirections(reader, channelId, timestamp, ref links, backwardRefTime, window, forwardRefTime);
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right:
                return TryFindLinksForward(reader, channelId, ref links, forwardRefTime, window);
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left:
                return TryFindLinksBackward(reader, channelId, ref links, backwardRefTime, window);
            default:
                return false;
        }
    }


    /// <summary>
    /// Queries backward from prevRefTime and forward from forwardRefTime, each over timeShift. If
    /// only one side finds links, that side is returned. If both do, the forward links are appended
    /// to the backward list, and the merged list goes through KeepNearestLinks relative to the
    /// original timestamp. Returns false only when both sides are empty.
    /// </summary>
    private bool TryFindLinksBothDirections(Gardalor.Archiving.ArchiveSource reader, Guid channelId, DateTime provRefUtcTime,
                                            ref List<Gardalor.Archiving.FramePartLink> framePartLinks, 
                                            DateTime prevRefTime, 
                                            TimeSpan timeShift, DateTime forwardRefTime)
    {
        var previouslyFoundLinks = FindNearestIndexedLinks(reader, channelId, prevRefTime, 
                                                           Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left, 
                                                           timeShift); 

        var forwardFoundLinks = FindNearestIndexedLinks(reader,
                                                        channelId,
                                                        forwardRefTime,
                                                        Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right,
                                                        timeShift);

        if(previouslyFoundLinks == null || previouslyFoundLinks.Count == 0)
        {
            if(forwardFoundLinks == null || forwardFoundLinks.Count == 0)
            {
                return false;
            }
            framePartLinks = forwardFoundLinks;
            return true;
        }
        else
        {
            if (forwardFoundLinks == null || forwardFoundLinks.Count == 0)
            {
                framePartLinks = previouslyFoundLinks;
                return true;
            }
            previouslyFoundLinks.AddRange(forwardFoundLinks);
            framePartLinks = previouslyFoundLinks;
            KeepNearestLinks(provRefUtcTime, ref framePartLinks);
            return true;
        }
    }

    /// <summary>
    /// Returns false and leaves links untouched when the backward query finds nothing, otherwise
    /// hands over the found list.
    /// </summary>
    private bool TryFindLinksBackward(Gardalor.Archiving.ArchiveSource reader, Guid channelId, ref List<Gardalor.Archiving.FramePartLink> links, DateTime timestamp, TimeSpan timeShift)
    {
        var selectedIndex = FindNearestIndexedLinks(reader, channelId, timestamp, Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left, timeShift);
        if (selectedIndex == null || selectedIndex.Count == 0)
        {
            return false;
        }
        links = selectedIndex;
        return true;
    }


    /// <summary>
    /// Returns false and leaves links untouched when the forward query finds nothing, otherwise
    /// hands over the found list.
    /// </summary>
    private bool TryFindLinksForward(Gardalor.Archiving.ArchiveSource reader, Guid channelId, ref List<Gardalor.Archiving.FramePartLink> links, DateTime timestamp, TimeSpan timeShift)
    {
        var selectedIndex = FindNearestIndexedLinks(reader, channelId, timestamp, Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right, timeShift);        
        if (selectedIndex == null || selectedIndex.Count == 0)
        {
            return false;
        }
        links = selectedIndex;
        return true;
    }

    /// <summary>
    /// Re-indexes the frame one SearchStep away in the given direction, or on both sides for Both;
    /// any other direction returns null.
    /// </summary>
    private List<Gardalor.Archiving.FramePartLink> ReindexNeighbourFrames(Gardalor.Archiving.ArchiveSource reader, Guid channelId, DateTime timestamp, 
                                                                        Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection direction, bool isStart)
    {
        switch(direction)
        {
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Both:
                return ReindexBothNeighbours(reader, channelId, timestamp, isStart);
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right:
                return ReindexNextFrame(reader, channelId, timestamp, isStart);
            case Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left:
                return ReindexPreviousFrame(reader, channelId, timestamp, isStart);
            default:
                return null;
        }
    }

    /// <summary>
    /// Re-indexes one SearchStep after and one SearchStep before the timestamp, right side first.
    /// Returns null when both are empty and whichever side is non-empty when only one is. When both
    /// have links, the right links are appended to the left list and the result goes through
    /// KeepNearestLinks.
    /// </summary>
    private List<Gardalor.Archiving.FramePartLink> ReindexBothNeighbours(Gardalor.Archiving.ArchiveSource reader, Guid channelId, System.DateTime timestamp, bool isStart)
    {
        var timeRight = timestamp + GroupingConstants.SearchStep;
        Gardalor.Analysis.MotionMap right;
        var rightLinks = FindFramePartLinksFromPreviouslyIndexedFrame(out right, reader, channelId, ref timeRight, 
                                                                   Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right, 
                                                                   isStart);

        var timeLeft = timestamp - GroupingConstants.SearchStep;
        Gardalor.Analysis.MotionMap left;
        var leftLinks = FindFramePartLinksFromPreviouslyIndexedFrame(out left, reader, channelId, ref timeLeft, 
                                                                   Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left, 
                                                                   isStart);
        if (leftLinks == null || leftLinks.Count == 0)
        {
            if (rightLinks == null || rightLinks.Count == 0)
            {
                return null;
            }
            else
            {
                return rightLinks;
            }
        }
        else
        {
            if (rightLinks == null || rightLinks.Count == 0)
            {
                return leftLinks;
            }
            leftLinks.AddRange(rightLinks);
            KeepNearestLinks(timestamp, ref leftLinks);
            return leftLinks;
        }
    }

    /// <summary>
    /// Re-indexes the frame found by searching backward from one SearchStep before the timestamp.
    /// </summary>
    private List<Gardalor.Archiving.FramePartLink> ReindexPreviousFrame(Gardalor.Archiving.ArchiveSource reader, Guid channelId, System.DateTime timestamp, bool isStart)
    {
        var previousTime = timestamp - GroupingConstants.SearchStep;
        Gardalor.Analysis.MotionMap motionMap;
        return FindFramePartLinksFromPreviouslyIndexedFrame(out motionMap, reader, channelId, ref previousTime, 
                                                             Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left, 
                                                             isStart);
    }

    /// <summary>
    /// Re-indexes the frame found by searching forward from one SearchStep after the timestamp.
    /// </summary>
    private List<Gardalor.Archiving.FramePartLink> ReindexNextFrame(Gardalor.Archiving.ArchiveSource reader, Guid channelId, System.DateTime timestamp, bool isStart)
    {
        var nextTime = timestamp + GroupingConstants.SearchStep;
        Gardalor.Analysis.MotionMap motionMap;
        return FindFramePartLinksFromPreviouslyIndexedFrame(out motionMap, reader, channelId, ref nextTime, 
                                                             Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Right, 
                                                             isStart);
    }

    /// <summary>
    /// Replaces the list with a new list that keeps, in their original order, only links whose
    /// deserialized pattern is a HumanIndex.
    /// </summary>
    private void KeepHumanLinks(ref List<Gardalor.Archiving.FramePartLink> links)
    {
        var humanLinks = new List<Gardalor.Archiving.FramePartLink>();
        foreach (var current in links)
        {
            // Every link's index is deserialized and cast to MacroscopIndex. Links whose pattern is
            // not a HumanIndex are dropped.
            var indexDesc = (MacroscopIndex)IndexSerializer.GetInstance().Deserialize(current.index);
            if (indexDesc.Pattern is Gardalor.Analysis.ObjectIndexing.HumanIndex)
            {
                humanLinks.Add(current);
            }
        }
        links = humanLinks;
    }

    /// <summary>
    /// True only when the pattern's parts include at least one part with ClusterId 2 and at least
    /// one with ClusterId 3. Other cluster ids are ignored, and a pattern with no parts gives
    /// false.
    /// </summary>
    private bool HasRequiredClusters(MacroscopIndex index)
    {
        var hasCluster3 = false;
        var hasCluster2 = false;
        foreach (var current in index.Pattern.Parts)
        {
            if (current.ClusterId == 3)
            {
                hasCluster3 = true;
            }
            if (current.ClusterId == 2)
            {
                hasCluster2 = true;
            }
        }
        return hasCluster2 & hasCluster3;
    }

    /// <summary>
    /// Keeps only links whose height is consistent with the channel's perspective model at their
    /// vertical position. The list is left unchanged when it is null or empty, when there is no
    /// calibration map, or when perspective is disabled for the channel. A missing channel config
    /// throws.
    /// </summary>
    private void FilterByPerspective(ref List<Gardalor.Archiving.FramePartLink> links, Guid channelId,
                                     Gardalor.Analysis.MotionMap perspectiveCalibMap)
    {
        if (links == null || links.Count == 0 || perspectiveCalibMap == null)
            return;

        var configRecord = _channelsConfigReader.FindChannelConfig(channelId);
        if (configRecord == null)
            throw new Gardalor.GardalorException("Конфигурация канала не найдена sgrdgrisgjrs");
        var chDef = configRecord.ChDef;
        if (!chDef.PerspectiveEnable)
            return;

        var temp = new List<Gardalor.Archiving.FramePartLink>();
        
        var convertor = new PerspectiveModel(chDef.PerspectiveSettings);

        foreach (var fp in links)
        {
            // Relative coordinates are converted to map pixels; for example, Top 0.25 and Height
            // 0.5 on a 240-row map give top 60 and height 120.
            var top = (int)Math.Round(fp.PositionF.Top * perspectiveCalibMap.Height);
            var height = (int)Math.Round(fp.PositionF.Height * perspectiveCalibMap.Height);

            if (GeometryChecks.IsHeightConsistent(top, height, 0.9, perspectiveCalibMap.Height,
                                               convertor,1.8))
                temp.Add(fp);
        }

        links = temp;
    }

    /// <summary>
    /// Keeps only links whose deserialized index has no pattern at all, the opposite selection to
    /// KeepHumanLinks, and replaces the list with the survivors.
    /// </summary>
    private void KeepUnclassifiedLinks(ref List<Gardalor.Archiving.FramePartLink> links)
    {
        var unclassifiedLinks = new List<Gardalor.Archiving.FramePartLink>();

        foreach (var framePartLink in links)
        {
            var desc = (MacroscopIndex)IndexSerializer.GetInstance().Deserialize(framePartLink.index);
            if (desc.Pattern == null)
            {
                unclassifiedLinks.Add(framePartLink);
            }
        }
        links = unclassifiedLinks;
    }

    /// <summary>
    /// Builds an index search over the whole frame, given as the relative rectangle 0,0,1,1, for
    /// the time window. The forward flag is false only for Left. Every channel in the list gets its
    /// own entry with the same start and finish times.
    /// </summary>
    private Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams CreateSearchParams(List<System.Guid> channelId, 
                                                                                          DateTime startTime, DateTime finishTime, 
                                                                                          Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection direction)
    {
        var rect = new System.Windows.Rect(0, 0, 1, 1);
        var forward = !(direction == Gardalor.Analysis.CrossCameraTracking.CrossCameraTrackingStartSearchDirection.Left);

        var interactiveSearchParams = new Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams(Gardalor.Archiving.InteractiveSearch.FramePartType.Index, 
                                                                                                       startTime, finishTime, 
                                                                            rect, 0, 1, 0, 1, 100, 
                                                                            null, null, forward, true, null, null)
        {
            ChannelParams = new List<Gardalor.Archiving.InteractiveSearch.InteractiveSearchChannelParams>()
        };

        foreach (var current in channelId)
        {
            var item = new Gardalor.Archiving.InteractiveSearch.InteractiveSearchChannelParams
            {
                Channel = current,
                FromTime = startTime,
                ToTime = finishTime
            };
            interactiveSearchParams.ChannelParams.Add(item);
        }
        return interactiveSearchParams;
    }

    /// <summary>
    /// All four bounds are inclusive; with a height range of 0.08 to 0.6, a link of height 0.6
    /// passes and one of 0.61 is dropped.
    /// </summary>
    private bool HasAcceptableSize(Gardalor.Archiving.FramePartLink link)
    {
        return link.PositionF.Height >= _minObjectHeight &&
               link.PositionF.Height <= _maxObjectHeight && 
               link.PositionF.Width >= _minObjectWidth &&
               link.PositionF.Width <= _maxObjectWidth;
    }
}
