using System;

using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.VideoAnalysts;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.Search;

using InteractiveSearch.Common;

namespace InteractiveSearch.Common;

[RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
internal class InteractiveSearchRequestProcessor : StreamedRequestProcessor<InteractiveSearchRequest, object>
{
    /// <summary>
    /// Handles a streamed interactive search request; results are read from a queue of 512
    /// messages.
    /// </summary>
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

        _queue = new DataQueue<object>(512); // queue for 512 messages
        queueReader = _queue;

        // At most five objects per send, going by the property name.
        MaxSentObjects = 5;
    }

    protected override void _PrepareDataForSending(InteractiveSearchRequest request)
    {
    }

    protected override void _Release()
    {
        // Setting Terminated lets the worker loop stop at its next check and queue its final
        // message.
        _queue = null;

        // Разрываем цикличность ссылок
        if (_getFramePartBufferHelper != null)
        {
            _getFramePartBufferHelper.Terminated = true;
            _getFramePartBufferHelper = null;
        }
    }

    protected override Exception? _ValidateRequestSafe(InteractiveSearchRequest request)
    {
        return _requestValidator.ValidateInteractiveSearchRequest(request, ClientData);
    }
}
