using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Runs one cross-camera search at a time on a background thread and reports the result through the
/// synchronization context captured when tracking starts.
/// </summary>
public class CrossCameraTrackingClient: CameraTrackingBase
{
    protected readonly AuthInfo AuthInfo;

    private CrossCameraTrackingStartParameters startParameters;

    private List<FramePartLink> framePartLinks;

    private SynchronizationContext synchronizationContext;

    private Thread trackingThread;

    private SearchResultHandler resultHandler;

    private bool connectionError;

    private bool serverIncompatible;

    private volatile bool stopped;

    private readonly AnalyseSystemFactory analyseSystemFactory;

    private readonly FrameDecodingService frameDecodingService;

    public CrossCameraTrackingClient(AnalyseSystemFactory analyseSystemFabric, FrameDecodingService frameDecodingService, AuthInfo authInfo)
    {
        if (analyseSystemFabric == null)
        {
            throw new ArgumentNullException("analyseSystemFabric");
        }
        if (frameDecodingService == null)
        {
            throw new ArgumentNullException("frameDecodingService");
        }
        analyseSystemFactory = analyseSystemFabric;
        this.frameDecodingService = frameDecodingService;
        AuthInfo = authInfo;
    }

    /// <summary>
    /// Runs on the tracking thread and resets the result flags, including the stop flag, before the
    /// blocking request, so a stop issued earlier does not cancel this run.
    /// </summary>
    private void RunTracking()
    {
        framePartLinks = null;
        connectionError = false;
        serverIncompatible = false;
        stopped = false;
        try
        {
            using (CommandRequestExecutor executor = new CommandRequestExecutor(new CrossCameraTrackingStartRequest(string.Empty, startParameters.ChannelId, AuthInfo, startParameters)))
            {
                object response = executor.GetPrepRetVal();
                // A stop during the blocking call makes the response be dropped rather than
                // stored.
                if (stopped)
                {
                    framePartLinks = null;
                }
                else
                {
                    // A response of any other type leaves the links null without raising an error.
                    framePartLinks = (response as List<FramePartLink>);
                }
            }
        }
        catch (ServerConnectionException connectionException)
        {
            connectionError = true;
            ErrorLogger.LogError(connectionException, "Ошибка соединения с сервером при старте межкамерного трекинга");
        }
        catch (ServerRequestDeserializationException deserializationException)
        {
            serverIncompatible = true;
            ErrorLogger.LogError(deserializationException, "Ошибка запроса межкамерного трекинга: сервер несовместим");
        }
        // Posted even after a caught failure so the handler always learns of the outcome;
        // exceptions of other types escape the thread and nothing is posted.
        synchronizationContext.Post(new SendOrPostCallback(OnTrackingCompleted), connectionError);
    }
    private void OnTrackingCompleted(object state)
    {
        // Checked again on the target thread because a stop may land between the post and its
        // delivery.
        if (stopped)
        {
            return;
        }
        // Copied to a local so a handler swap during the call cannot change which handler runs.
        SearchResultHandler handler = resultHandler;
        if (handler != null)
        {
            TrackingResult result = new TrackingResult
            {
                FrameParts = framePartLinks,
                IsConnectionError = connectionError,
                IsServerIncompatible = serverIncompatible,
                OriginalFrameUtcTime = startParameters.OriginalFrameUtcTime,
                SearchDirection = startParameters.SearchDirection
            };
            handler(result);
        }
    }
    public bool StartTracking(Guid channelId, DateTime originalFrameUtcTime, CrossCameraTrackingStartSearchDirection searchDirection, bool isStart, SearchResultHandler handler)
    {
        // Raises the stop flag so a run still in flight discards its response and its completion
        // callback returns early.
        StopTracking();
        startParameters = new CrossCameraTrackingStartParameters
        {
            OriginalFrameUtcTime = originalFrameUtcTime,
            ChannelId = channelId,
            SearchDirection = searchDirection,
            DecreaseRate = ThresholdDecreaseRate.Default,
            IsStart = isStart
        };
        resultHandler = handler;
        // Captured on the calling thread so the completion callback runs there; if the caller has
        // no context this is null and the post at the end of the run fails.
        synchronizationContext = SynchronizationContext.Current;
        trackingThread = new Thread(new ThreadStart(RunTracking))
        {
            Name = "CrossCameraTrackingClientThread",
            IsBackground = true
        };
        trackingThread.Start();
        // Always true; failures are reported later through the handler.
        return true;
    }

    public void StopTracking()
    {
        // Only flags and clears state; the background request is not interrupted and runs to its
        // end.
        stopped = true;
        framePartLinks = null;
        startParameters = null;
        connectionError = false;
        serverIncompatible = false;
    }

    public virtual ArchivedPart CreateFramePartSearch(FramePartLink framePartLink, FrameContext frameContext, ArchiveFramesReceiverFabric receiverFabric)
    {
        return new FrameSearchStep(analyseSystemFactory, framePartLink, receiverFabric, frameContext, frameDecodingService);
    }
    public virtual ArchivedPart CreateIndexatorSearch(IndexatorPattern pattern, DecodedBitmap bitmap, FrameContext frameContext)
    {
        return new IndexatorPatternSearchStep(analyseSystemFactory, pattern, bitmap, frameContext);
    }
    public List<DecodedFrame> DecodeFrames(List<FramePartWithReqId> frameParts)
    {
        return FrameDecoder.DecodeFrames(frameParts);
    }
}
