/*
 * Incoming packed frames are filtered and buffered as they arrive, then handed out one at a time
 * as interleaved RTP byte blocks. The constructor subscribes to the source's FrameArrived event,
 * and the handler queues a copy of each frame whose type a configured track supports.
 * ReadReferencedBlocks dequeues one frame with a timeout and converts each of its packets into
 * bytes framed for that track's RTP channel. Header field reads pass straight through to the
 * source. Dispose raises Disposed, unsubscribes and disposes the queue.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer.Rtsp.MediaSources;
using Gardalor.ClientServer.Rtsp.Utils;

internal class PacketsReader : IDisposable, IFrameDataReader
{
    #region Public methods

    public PacketsReader(ReadOnlyCollection<TrackReference> configuredMediaTracks, IBytesMemoryManager memoryManager, IFrameHeaderReader rtpPackedFramesSource)
    {
        if (configuredMediaTracks == null)
        {
            throw new ArgumentNullException("configuredMediaTracks");
        }

        if (rtpPackedFramesSource == null)
        {
            throw new ArgumentNullException("rtpPackedFramesSource");
        }

        _configuredMediaTracks = configuredMediaTracks;
        _memoryManager = memoryManager;
        _rtpPackedFramesSource = rtpPackedFramesSource;

        // Frames start being queued from this point on, until Dispose removes the handler.
        _rtpPackedFramesSource.FrameArrived += OnRtpPackedFrameFragmentArrived;
    }

    public event Action<IFrameDataReader> Disposed;

    public void Dispose()
    {
        try
        {
            if (_alreadyDisposed)
            {
                return;
            }

            // Taking the handler and clearing the event means later subscribers are dropped, and a
            // later Dispose call cannot raise it again.
            var handler = Disposed;
            Disposed = null;
            if (handler != null)
            {
                handler(this);
            }

            _alreadyDisposed = true;
            _rtpPackedFramesSource.FrameArrived -= OnRtpPackedFrameFragmentArrived;
            _rtpPacketsQueue.Dispose();
        }
        catch (Exception exc)
        {
            // Failures are only logged, so Dispose never throws to its caller.
            Logger.WriteExceptionInfo(exc, "PacketsReader->Dispose");
        }
    }

    #endregion

    #region IFrameDataReader Members

    uint IFrameDataReader.ReadUIntField(TrackDescription trackDescription)
    {
        // The track description is ignored here, while the ushort read passes it on.
        return _rtpPackedFramesSource.ReadUIntHeader();
    }

    ushort IFrameDataReader.ReadUShortField(TrackDescription trackDescription)
    {
        return _rtpPackedFramesSource.ReadUShortField(trackDescription);
    }

    ReferencedEnumerable<IReferencedBytes> IFrameDataReader.ReadReferencedBlocks(int timeoutInMilliseconds)
    {
        var packedFramesFirstFragment = _rtpPacketsQueue.Dequeue(timeoutInMilliseconds);

        try
        {
            // A null result means no frame arrived within the timeout.
            if (packedFramesFirstFragment == null)
            {
                throw new RtspTimeoutException();
            }

            // If several tracks support the type, the first in configured order supplies the
            // channel.
            var mediaTrack = _configuredMediaTracks.FirstOrDefault(f => f.Track.SupportsFrameType(packedFramesFirstFragment.FrameType));

            if (mediaTrack == null)
            {
                throw new RtspException("Readed not configured rtp frame type");
            }

            using (var rtpPackedRangComponents = new ReferencedList<IReferencedBytes>())
            {
                foreach (RtpPacket rtpPacket in packedFramesFirstFragment.Packets)
                {
                    // The local reference is disposed right after it is added to the list.
                    using (var referencedBytes = rtpPacket.CreateReferencedBytes(_memoryManager, mediaTrack.RtpChannel))
                    {
                        rtpPackedRangComponents.Add(referencedBytes);
                    }
                }

                return rtpPackedRangComponents.CreateReferencedListCopy();
            }
        }
        finally
        {
            // The dequeued frame is disposed on every path, including timeout-free errors such as
            // an unconfigured type.
            if (packedFramesFirstFragment != null)
            {
                packedFramesFirstFragment.Dispose();
            }
        }
    }

    #endregion

    #region Private methods

    private void OnRtpPackedFrameFragmentArrived(RtpPackedFrame rtpFrameData)
    {
        // The copy is made before the type check, so a frame that gets filtered out must dispose
        // its copy.
        var frameCopy = rtpFrameData.CopyFrame();
        var isConfiguredFrameType =
            _configuredMediaTracks.Any(f => f.Track.SupportsFrameType(rtpFrameData.FrameType));
        if (!isConfiguredFrameType)
        {
            frameCopy.Dispose();
            return;
        }
        _rtpPacketsQueue.Enqueue(frameCopy);
    }

    #endregion

    #region Data members

    private readonly ReadOnlyCollection<TrackReference> _configuredMediaTracks;
    private readonly IBytesMemoryManager _memoryManager;
    private readonly IFrameHeaderReader _rtpPackedFramesSource;
    private readonly RtpPackedFramesQueue _rtpPacketsQueue = new RtpPackedFramesQueue(100, 30);
    /// <summary>
    /// Volatile makes a Dispose on one thread visible to a Dispose call on another.
    /// </summary>
    private volatile bool _alreadyDisposed;

    #endregion
}
