/*
 * Serves one streamed interactive search request. _Initialize starts an InteractiveSearchWorker
 * over the main archive. Each _PrepareDataForSending call takes the worker's next result, with a
 * 5000 limit, and enqueues either the found frame part or the search state into the queue the base
 * class reads. _WorkDone turns true once a result reports the search finished. _Release drops the
 * queue and marks the worker terminated.
 */
using System;

using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.VideoAnalysts;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.Search;

using InteractiveSearch.Common;
using CommonTools.DataQueue;

namespace InteractiveSearch.Common;

[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
internal class InteractiveSearchRequestProcessor : StreamedRequestProcessor<InteractiveSearchRequest, object>
{
    private readonly GroupTrackingRequestValidator _requestValidator;
    private readonly AnalyseSystemFactory _analyseSystemFabric;
    private DataQueue<object>? _queue;

    private InteractiveSearchWorker? _getFramePartBufferHelper;

    private InteractiveSearchRequest? _request;

    private bool _finished;

    private int _foundCnt;

    public override string ToString() => nameof(InteractiveSearchRequestProcessor);

    public InteractiveSearchRequestProcessor(GroupTrackingRequestValidator requestValidator, AnalyseSystemFactory analyseSystemFabric)
    {
        if (analyseSystemFabric == null)
        {
            throw new ArgumentNullException(nameof(analyseSystemFabric));
        }

        _requestValidator = requestValidator;
        _analyseSystemFabric = analyseSystemFabric;

        // The same queue object is given to the base class as queueReader, so whatever is enqueued
        // here is what gets streamed.
        _queue = new DataQueue<object>(512); // queue for 512 messages
        queueReader = _queue;

        MaxSentObjects = 5;
    }

    protected override bool _WorkDone => _finished;

    /// <summary>
    /// Starts the search worker over the server's archive (its main archive: the request names no other).
    /// </summary>
    protected override void _Initialize(InteractiveSearchRequest request)
    {
        _request = request;
        _getFramePartBufferHelper = new InteractiveSearchWorker(_analyseSystemFabric, ArchiveServiceLocator.GetInstance(), request.SearchParams, ArchiveTypes.MainArchive);
    }

    /// <summary>
    /// Sends the worker's next answer: a found frame part, else the search's state (kept alive, or over).
    /// </summary>
    protected override void _PrepareDataForSending(InteractiveSearchRequest request)
    {
        // No result, or a queue already dropped by _Release, means nothing is enqueued and
        // _finished keeps its value.
        var result = _getFramePartBufferHelper?.GetNext(5000);
        if (result == null || _queue == null)
        {
            return;
        }
        if (result.FramePart != null)
        {
            _queue.Enqueue(result.FramePart);
            _foundCnt++;
        }
        else
        {
            _queue.Enqueue(result.SearchState);
        }
        // The flag is taken from every result, including ones that carry a frame part.
        _finished = result.SearchState.SearchFinished;
    }

    protected override void _Release()
    {
        _queue = null;

        // Разрываем цикличность ссылок
        if (_getFramePartBufferHelper != null)
        {
            // The worker's search loop checks Terminated after each pass and then queues a final
            // finished result.
            _getFramePartBufferHelper.Terminated = true;
            _getFramePartBufferHelper = null;
        }
    }

    protected override Exception? _ValidateRequestSafe(InteractiveSearchRequest request)
    {
        // Validation uses this connection's ClientData. The validator's exception, if any, is
        // returned as the result.
        return _requestValidator.ValidateInteractiveSearchRequest(request, ClientData);
    }
}
