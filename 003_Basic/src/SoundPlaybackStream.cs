/*
 * Frames given to DeliverSound are queued, and the ReceiveFrames loop takes them off the queue one
 * by one, waiting up to 1000 per call, and passes each to the subclass's
 * OnSoundFrameRefresherRequestedResize. ClearSoundDataQueues drops frames still waiting. A
 * separate extension compares two codecs by four format values.
 */
using Gardalor.Frames.Sound;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic.Queues;

public abstract class SoundPlaybackStream : CameraStreamBase
{
    protected abstract void OnSoundFrameRefresherRequestedResize(RawSoundFrame frame);

    protected readonly OutputSoundQueue OutputSoundQueue = new OutputSoundQueue(2);

    protected SoundPlaybackStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void ReceiveFrames()
    {
        while (!StopRequested)
        {
            RawSoundFrame frame = OutputSoundQueue.Dequeue(1000);

            // A null result ends the loop even when no stop was requested, so ReceiveFrames
            // returns instead of waiting again.
            if (frame == null)
            {
                break;
            }

            OnSoundFrameRefresherRequestedResize(frame);
        }
    }

    protected override void DeliverSound(RawSoundFrame frame)
    {
        OutputSoundQueue.Enqueue(frame);
    }

    protected void ClearSoundDataQueues()
    {
        OutputSoundQueue.Clear();
    }
}

public static class OutputSoundCodecExtensions
{
    #region Public methods

    public static bool IsEqual(this OutputSoundCodec a, OutputSoundCodec b)
    {
        // Only these four values are compared, so two distinct codec instances with matching
        // values count as equal.
        return a.BitsPerSample == b.BitsPerSample
               && a.Channels == b.Channels
               && a.DesiredCompressedPortionSize == b.DesiredCompressedPortionSize
               && a.SamplesRate == b.SamplesRate;
    }

    #endregion
}
