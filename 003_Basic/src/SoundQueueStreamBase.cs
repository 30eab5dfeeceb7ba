/*
 * Feeds sound frames through a queue. PushSoundFrame enqueues each frame, and PlaybackLoop
 * dequeues it with a wait argument of 1000 and passes it to the subclass's ProcessSoundFrame. This
 * goes on until cancellation or until the loop condition stops it.
 */
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Queues;

public abstract class SoundQueueStreamBase : CameraStreamBase
{
    protected readonly OutputSoundQueue _soundQueue = new OutputSoundQueue(2);

    protected SoundQueueStreamBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override void PlaybackLoop(CancellationToken t)
    {
        while (!t.IsCancellationRequested && !isRunning)
        {
            RawSoundFrame frame = _soundQueue.Dequeue(1000);

            // A null from Dequeue ends playback instead of waiting again.
            if (frame == null)
                break;

            ProcessSoundFrame(frame);
        }
    }
    protected override void PushSoundFrame(RawSoundFrame frame)
    {
        _soundQueue.Enqueue(frame);
    }

    protected void ClearQueue()
    {
        _soundQueue.Clear();
    }

    protected abstract void ProcessSoundFrame(RawSoundFrame frame);
}
