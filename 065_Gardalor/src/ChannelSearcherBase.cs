using System;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.NewArchive;

// The client's engine of a search over one server's channels (used by 065's ChannelSearcher,
// CrossCameraTrackingSearchStep and GroupFrameSearcher): the step's request goes to the server, whose streamed answer
// (the search's states, each found part after its state, keep-alives) comes back into the searcher's queue.

/// <summary>
/// One search step: the request it sends (CreateServerRequest) for its search (Params) under its request id (ReqId,
/// also the step's session).
/// </summary>
public abstract class SearchStepBase
{
    protected SearchStepBase(InteractiveSearchParams pars, Guid reqId)
    {
        Params = pars;
        ReqId = reqId;
    }

    public InteractiveSearchParams Params { get; private set; }

    public Guid ReqId { get; private set; }

    protected abstract ServerRequest CreateServerRequest(string sessionId, InteractiveSearchParams prms, AuthInfo ai, ArchiveTypes type);

    /// <summary>The step's request to the server at serverUrl, searching the main archive.</summary>
    public ServerRequest CreateRequest(string serverUrl, AuthInfo authInfo)
    {
        var request = CreateServerRequest(ReqId.ToString(), Params, authInfo, ArchiveTypes.MainArchive);
        request.SetServerUrls(new ServerUrls(serverUrl));
        return request;
    }
}

/// <summary>
/// Searches the channels of one server (the module): StartSearchResultReceiving sends a step's request and reads the
/// server's answer on a thread of its own; each found part (with its state) and the search's last state go to the
/// output queue as FramePartWithReqId. At most the given number of answers wait there unprocessed: each
/// StartRequestProcessing lets one more come. An answer that cannot be had (the server not reached, the request
/// refused) ends the search: its last state is queued. The request goes to the server's address in the configuration
/// (RuntimeContext.Config) with the credentials the client started with (NetworkProtocolProvider.GetClientInitArgs).
/// </summary>
public abstract class IChannelSearcher
{
    private readonly Guid _moduleId;
    private readonly DataQueue<DataWithReqId> _outputDataQueue;
    private readonly object _sync = new object();
    private Guid _reqId;
    private SemaphoreSlim _slots;
    private CommandRequestExecutor _executor;
    private volatile bool _released;

    protected IChannelSearcher(Guid moduleId, DataQueue<DataWithReqId> outputDataQueue)
    {
        _moduleId = moduleId;
        _outputDataQueue = outputDataQueue;
    }

    protected abstract SearchStepBase CreateStep(InteractiveSearchParams pars, Guid reqId);

    /// <summary>How long (seconds) the server's answer may stay silent before the search is given up.</summary>
    protected abstract double GetMaxSearchDuration();

    public void StartSearchResultReceiving(Guid reqId, InteractiveSearchParams prms, int maxWaitingResults)
    {
        var step = CreateStep(prms, reqId);
        lock (_sync)
        {
            StopReceiving();
            _released = false;
            _reqId = reqId;
            _slots = new SemaphoreSlim(maxWaitingResults);
        }
        var slots = _slots;
        var thread = new Thread(() => ReceiveResults(step, slots)) { Name = "ChannelSearcher", IsBackground = true };
        thread.Start();
    }

    /// <summary>An answer of the request has been processed: another may come.</summary>
    public void StartRequestProcessing(Guid reqId)
    {
        lock (_sync)
        {
            if (reqId == _reqId && _slots != null)
                _slots.Release();
        }
    }

    public void Release()
    {
        lock (_sync)
        {
            _released = true;
            StopReceiving();
        }
    }

    private void StopReceiving()
    {
        if (_executor != null)
        {
            _executor.Dispose();
            _executor = null;
        }
        if (_slots != null)
        {
            _slots.Release(int.MaxValue / 2);
            _slots = null;
        }
    }

    private void ReceiveResults(SearchStepBase step, SemaphoreSlim slots)
    {
        var lastState = new ArchiveFramePartResultStatus(DateTime.MinValue, true);
        try
        {
            var request = step.CreateRequest(GetServerUrl(), GetAuthInfo());
            request.TimeoutMs = (int)(GetMaxSearchDuration() * 1000);
            CommandRequestExecutor executor;
            lock (_sync)
            {
                if (_released)
                    return;
                executor = _executor = new CommandRequestExecutor(request);
            }
            var state = ArchiveFramePartResultStatus.Empty;
            object packet;
            while (!_released && (packet = executor.ReadPacket()) != null)
            {
                if (packet is ArchiveFramePartResultStatus)
                {
                    state = (ArchiveFramePartResultStatus)packet;
                    if (state.SearchFinished)
                    {
                        lastState = state;
                        break;
                    }
                }
                else if (packet is FramePartLink)
                {
                    var link = (FramePartLink)packet;
                    state.Channel = link.srcid;
                    if (!Put(new FramePartWithReqId(step.ReqId, link) { MotionObjectFrame = new DecodedBitmap(link.srcid, link.timestmp), SearchStatus = state }, slots))
                        return;
                }
            }
        }
        catch (Exception ex)
        {
            if (!_released)
                ErrorLogger.LogException(ex, "Поиск по каналам сервера " + _moduleId + " прерван");
        }
        if (!_released)
            Put(new FramePartWithReqId(step.ReqId, null) { SearchStatus = lastState }, slots);
    }

    private bool Put(FramePartWithReqId answer, SemaphoreSlim slots)
    {
        slots.Wait();
        if (_released)
            return false;
        _outputDataQueue.Enqueue(answer);
        return true;
    }

    private string GetServerUrl()
    {
        var config = RuntimeContext.Config;
        if (config == null || !config.HasServer(_moduleId))
            throw new GardalorException("The configuration has no server " + _moduleId);
        return config.GetServer(_moduleId).GetServerUrl();
    }

    private static AuthInfo GetAuthInfo()
    {
        var client = NetworkProtocolProvider.GetClientInitArgs();
        return client == null ? null : client.GetAuthInfo();
    }
}
