/*
 * Queries a frame source for readiness, completion, pending frames and subscriber support.
 */
using Gardalor.IpDevices;

public interface IFrameStateQuery
{
    bool CanServe(DecodingSubscriber targetImageType);
    bool IsReady();

    bool IsFinished();

    bool HasPendingFrames();


}
