using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Archiving
{
    /// <summary>
    /// What a receiver of archive frames hands them to (the frame sources and players implement it).
    /// </summary>
    public interface FrameCallback
    {
        /// <summary>A batch of frames, or an end notice; the message is disposed once this returns.</summary>
        void SendMessage(ArchiveFramesMessage message);

        /// <summary>The receiver has stopped and sends nothing more.</summary>
        void SetCompleted(bool completed);

        /// <summary>False while the taker can take no more frames; the receiver then waits before it reads on.</summary>
        bool CanAcceptFrames();
    }

    /// <summary>
    /// A batch of one channel's archive frames of one type (frame: the last frame with the frames it depends on,
    /// link: where the batch ends in the archive), or, with no frame, the notice that the archive ends there.
    /// </summary>
    public class ArchiveFramesMessage : IDisposable
    {
        public readonly Guid sessionId;

        public readonly FrameTypes frameType;

        public readonly FrameRef frame;

        public readonly FrameLink link;

        public readonly bool isEndOfData;

        public ArchiveFramesMessage(Guid sessionId, FrameTypes frameType, FrameRef frame = null, FrameLink link = null,
            bool isEndOfData = false)
        {
            this.sessionId = sessionId;
            this.frameType = frameType;
            this.frame = frame;
            this.link = link;
            this.isEndOfData = isEndOfData;
        }

        /// <summary>A message of its own over the same frames, for a taker that keeps them past SendMessage.</summary>
        public ArchiveFramesMessage GetCopy()
        {
            return new ArchiveFramesMessage(sessionId, frameType, frame == null ? null : frame.GetCopy(), link, isEndOfData);
        }

        public void Dispose()
        {
            if (frame != null)
                frame.Dispose();
        }
    }

    /// <summary>
    /// Receives one channel's archive frames as its parameters ask for them, on a thread of its own (Run), and hands
    /// them to its distributor until the archive ends or Stop is called.
    /// </summary>
    public abstract class ArchiveFramesReceiverBase
    {
        /// <summary>How long the receiving loop waits while the distributor can take no more frames (ms).</summary>
        protected const int IdleSleepInterval = 10;

        private readonly ArchiveFramesReceiverParams _receiverParams;
        private volatile bool _isStopping;

        protected ArchiveFramesReceiverBase(ArchiveFramesReceiverParams receiverParams, FrameCallback framesDistributor,
            int maxBufferedVideoFrames)
        {
            if (receiverParams == null)
                throw new ArgumentNullException("receiverParams");
            if (framesDistributor == null)
                throw new ArgumentNullException("framesDistributor");
            _receiverParams = receiverParams;
            FramesDistributor = framesDistributor;
            MaxBufferedVideoFrames = maxBufferedVideoFrames;
        }

        protected FrameCallback FramesDistributor { get; private set; }

        protected int MaxBufferedVideoFrames { get; private set; }

        protected bool IsStopping
        {
            get { return _isStopping; }
        }

        /// <summary>Starts receiving (ExecuteReceiving with the receiver's parameters) on a background thread.</summary>
        public void Run()
        {
            var thread = new Thread(ExecuteReceiving) { IsBackground = true, Name = "ArchiveFramesReceiver " + _receiverParams.ChannelId };
            thread.Start(_receiverParams);
        }

        /// <summary>Asks the receiving loop to end; it sends nothing more once it sees the request.</summary>
        public virtual void Stop()
        {
            _isStopping = true;
        }

        protected abstract void ExecuteReceiving(object state);
    }
}
