/*
 * Pairs a CoreEvent with a Guid; CameraEventReceiverWorker passes its subscriber id as RequestId.
 */
using System;
using Gardalor.RealTimeFrameProviding;

internal class EventQueueItem
{
    private readonly Guid _requestId;

    public EventQueueItem(Guid requestId, CoreEvent coreEvent)
    {
        _requestId = requestId;
        CoreEvent = coreEvent;
    }

    public Guid RequestId => _requestId;

    public CoreEvent CoreEvent { get; }
}
