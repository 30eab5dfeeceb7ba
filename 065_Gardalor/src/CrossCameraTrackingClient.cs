/*
 * Runs a cross-camera tracking request for one channel and time on a background thread and reports
 * the outcome to a caller-supplied handler on the synchronization context captured at start.
 * StartTracking stops any earlier run, stores the new parameters and handler, then starts the
 * thread. RunTracking sends the request and posts the outcome back, where the fields are filled
 * and OnTrackingCompleted builds a TrackingResult from them. StopTracking clears those fields and
 * raises the volatile stop flag that both sides check. The remaining methods build archive search
 * steps and decode frames.
 */
using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using System;
using System.Collections.Generic;
using System.Threading;

public class CrossCameraTrackingClient: CameraTrackingBase
{
    protected readonly AuthInfo AuthInfo;

    private CrossCameraTrackingStartParameters startParameters;

    private List<FramePartLink> framePartLinks;

    /// <summary>
    /// Captured in StartTracking; the worker posts its outcome here, so the result fields are
    /// written on the caller's side rather than on the worker thread.
    /// </summary>
    private SynchronizationContext synchronizationContext;

    /// <summary>
    /// Identifies the current run; a finished run posts its result only if it is still this thread.
    /// </summary>
    private Thread trackingThread;

    private SearchResultHandler resultHandler;

    private bool connectionError;

    private bool serverIncompatible;

    /// <summary>
    /// Written on the caller's side and read on the tracking thread, hence volatile. It is checked
    /// after the reply comes back and again inside the posted callback.
    /// </summary>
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
    /// Runs on the tracking thread and keeps its result in locals; only the current, unstopped run
    /// stores it in the fields on the captured context.
    /// </summary>
    private void RunTracking()
    {
        // Read once into a local because StopTracking may set the field to null while this run is
        // working.
        CrossCameraTrackingStartParameters parameters = startParameters;
        Thread workerThread = Thread.CurrentThread;
        List<FramePartLink> foundParts = null;
        bool isConnectionError = false;
        bool isServerIncompatible = false;
        // Stopped before this run read its parameters; there is nothing to report.
        if (parameters == null)
        {
            return;
        }
        try
        {
            using (CommandRequestExecutor executor = new CommandRequestExecutor(new CrossCameraTrackingStartRequest(string.Empty, parameters.ChannelId, AuthInfo, parameters)))
            {
                object response = executor.GetPrepRetVal();
                // Stopping while the request runs discards whatever reply came back.
                if (stopped)
                {
                    foundParts = null;
                }
                else
                {
                    // A reply that is not a list of frame-part links becomes null rather than an
                    // error.
                    foundParts = (response as List<FramePartLink>);
                }
            }
        }
        catch (ServerConnectionException connectionException)
        {
            // Only these two exception types become flags; in both cases the local result stays
            // null.
            isConnectionError = true;
            ErrorLogger.LogError(connectionException, "Ошибка соединения с сервером при старте межкамерного трекинга");
        }
        catch (ServerRequestDeserializationException deserializationException)
        {
            isServerIncompatible = true;
            ErrorLogger.LogError(deserializationException, "Ошибка запроса межкамерного трекинга: сервер несовместим");
        }
        // Posted even after a caught failure so the handler always learns of the outcome;
        // exceptions of other types escape the thread and nothing is posted.
        // A run replaced by a later start is no longer the tracking thread, so its result is dropped.
        synchronizationContext.Post(delegate
        {
            if (!stopped && trackingThread == workerThread)
            {
                framePartLinks = foundParts;
                connectionError = isConnectionError;
                serverIncompatible = isServerIncompatible;
                OnTrackingCompleted(isConnectionError);
            }
        }, isConnectionError);
    }
    private void OnTrackingCompleted(object state)
    {
        if (stopped)
        {
            return;
        }
        // Copied to a local so the null check and the call use the same delegate.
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
        // Stops a run still in flight; its result is dropped because it is no longer the tracking
        // thread.
        StopTracking();
        // Cleared after StopTracking set it, so the new run and its posted callback are not
        // treated as stopped.
        stopped = false;
        startParameters = new CrossCameraTrackingStartParameters
        {
            OriginalFrameUtcTime = originalFrameUtcTime,
            ChannelId = channelId,
            SearchDirection = searchDirection,
            DecreaseRate = ThresholdDecreaseRate.Default,
            IsStart = isStart
        };
        resultHandler = handler;
        synchronizationContext = SynchronizationContext.Current;
        // A background thread does not keep the process alive if a request is still waiting at
        // exit.
        trackingThread = new Thread(new ThreadStart(RunTracking))
        {
            Name = "CrossCameraTrackingClientThread",
            IsBackground = true
        };
        trackingThread.Start();
        // Starting always returns true; connection and compatibility failures arrive later as
        // flags in the handler's result.
        return true;
    }

    public void StopTracking()
    {
        stopped = true;
        // Resetting the result fields means a dropped run leaves nothing behind for the next
        // completion.
        framePartLinks = null;
        startParameters = null;
        connectionError = false;
        serverIncompatible = false;
    }

    /// <summary>
    /// Virtual, so a subclass can substitute its own search steps; both factories pass the analysis
    /// factory from the constructor through.
    /// </summary>
    public virtual ArchivedPart CreateFramePartSearch(FramePartLink framePartLink, FrameContext frameContext, ArchiveFramesReceiverFabric receiverFabric)
    {
        return new FrameSearchStep(analyseSystemFactory, framePartLink, receiverFabric, frameContext, frameDecodingService);
    }
    public virtual ArchivedPart CreateIndexatorSearch(IndexatorPattern pattern, DecodedBitmap bitmap, FrameContext frameContext)
    {
        return new IndexatorPatternSearchStep(analyseSystemFactory, pattern, bitmap, frameContext);
    }
    /// <summary>
    /// Uses the static FrameDecoder, not the decoding service held by this instance.
    /// </summary>
    public List<DecodedFrame> DecodeFrames(List<FramePartWithReqId> frameParts)
    {
        return FrameDecoder.DecodeFrames(frameParts);
    }
}
