/*
 * Buffers frames pushed by a frame source and hands them out as serialized RTP packets.
 * OnFrameReceived queues a copy of each frame only if some configured track accepts its type.
 * ReadBytes dequeues with a timeout, picks the first matching track and serializes every packet
 * with that track's payload type. Dispose fires the closed handlers, detaches from the source and
 * disposes the queue.
 */
using Gardalor;
using Gardalor.ClientServer.Rtsp.Exceptions;
using Gardalor.ClientServer.Rtsp.MediaSources;
using Gardalor.ClientServer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

internal class PacketsReader : IDisposable, IBinaryStreamReader
{
    private readonly ReadOnlyCollection<ConfiguredMediaTrack> mediaTracks;
    private readonly IBytesMemoryManager bytesMemoryManager;

    private readonly IFrameHeaderParser framesSource;
    private volatile bool isDisposed;
    /// <summary>
    /// The sound cap is 100 and the video cap is 30, so the queue's own capacity is the smaller
    /// value, 30.
    /// </summary>
    private readonly RtpPackedFramesQueue framesQueue = new RtpPackedFramesQueue(100, 30);

    private Action<IBinaryStreamReader> closedHandlers;

    /// <summary>
    /// Lock-free add: the compare-exchange is retried until no other thread replaced the delegate
    /// between the read and the swap.
    /// </summary>
    public void AddClosedHandler(Action<IBinaryStreamReader> handler)
    {
        var current = closedHandlers;
        Action<IBinaryStreamReader> previous;
        do
        {
            previous = current;
            var combined = (Action<IBinaryStreamReader>)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref closedHandlers, combined, previous);
        } while (current != previous);
    }

    /// <summary>
    /// Uses the same retry loop with Delegate.Remove; removing a handler that is not present leaves
    /// the list unchanged.
    /// </summary>
    public void RemoveClosedHandler(Action<IBinaryStreamReader> handler)
    {
        var current = closedHandlers;
        Action<IBinaryStreamReader> previous;
        do
        {
            previous = current;
            var remaining = (Action<IBinaryStreamReader>)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref closedHandlers, remaining, previous);
        } while (current != previous);
    }

    public PacketsReader(ReadOnlyCollection<ConfiguredMediaTrack> configuredMediaTracks, IBytesMemoryManager memoryManager, IFrameHeaderParser rtpPackedFramesSource)
    {
        if (configuredMediaTracks == null)
            throw new ArgumentNullException("configuredMediaTracks");
        if (rtpPackedFramesSource == null)
            throw new ArgumentNullException("rtpPackedFramesSource");

        mediaTracks = configuredMediaTracks;
        bytesMemoryManager = memoryManager;
        framesSource = rtpPackedFramesSource;
        // From here on, frames arrive through OnFrameReceived until Dispose removes this
        // subscription.
        framesSource.FrameReceived += OnFrameReceived;
    }

    public void Dispose()
    {
        try
        {
            if (isDisposed)
                return;
            // The list is cleared before it is invoked, so the handlers registered so far run only
            // on this call.
            var handler = closedHandlers;
            closedHandlers = null;
            if (handler != null) handler.Invoke(this);
            isDisposed = true;
            framesSource.FrameReceived -= OnFrameReceived;
            framesQueue.Dispose();
        }
        catch (Exception ex)
        {
            // Any exception is logged, not rethrown.
            Logger.LogException(ex, "PacketsReader->Dispose");
        }
    }

    private void OnFrameReceived(RtpPackedFrame rtpPackedFrame)
    {
        // A copy is queued rather than the frame passed in. When no track accepts its type, the
        // copy is disposed at once; otherwise the queue owns it.
        var packedFrame = rtpPackedFrame.CopyFrame();
        if ((!mediaTracks.Any(c => c.Track.SupportsFrameType((rtpPackedFrame.FrameType)))))
        {
            packedFrame.Dispose();
            return;
        }
        framesQueue.Enqueue(packedFrame);
    }

    uint IBinaryStreamReader.ReadFrameFlagsFromStream(MediaTrack track)
    {
        return framesSource.ReadFrameFlags(track);
    }

    ushort IBinaryStreamReader.GetSequenceNumber(MediaTrack c)
    {
        return framesSource.GetSequenceNumber(c);
    }

    ReferencedEnumerable<IReferencedBytes> IBinaryStreamReader.ReadBytes(int timeout)
    {
        var rtpPackedFrame = framesQueue.Dequeue(timeout);
        try
        {
            if (rtpPackedFrame == null)
                throw new RtspTimeoutException();
            // The first matching track wins: with H.264 and G.711 tracks configured, an H264P
            // frame maps to the H.264 track and its payload type.
            var readMediaTrack = mediaTracks.FirstOrDefault(c => c.Track.SupportsFrameType((rtpPackedFrame.FrameType)));
            if (readMediaTrack == null)
                throw new RtspException("Readed not configured rtp frame type");


            using (var result = new ReferencedList<IReferencedBytes>())
            {
                
                foreach (var packet in rtpPackedFrame.Packets)
                {
                    // The using blocks release this method's own handles, and the caller receives
                    // the list copy.
                    using (var unpackedPacket = packet.Serialize(bytesMemoryManager, readMediaTrack.PayloadType))
                        result.Add(unpackedPacket);
                }
                return result.CreateReferencedListCopy();
            }
        }
        finally
        {
            // The dequeued frame is disposed both on success and when an exception is thrown.
            if (rtpPackedFrame != null)
                rtpPackedFrame.Dispose();
        }
    }
}
