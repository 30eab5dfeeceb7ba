/*
 * Rebuilds whole media frames from a sequence of chunks and hands each finished frame to the
 * subscribers registered for its media type. ProcessChunk parses every chunk as an NvrMediaFrame,
 * and a chunk whose IsValid is true starts a new frame. Payloads from that chunk and the ones
 * after it are appended until the announced length is reached, and then DispatchFrame runs. The
 * partial frame lives in the fields between calls, so chunks must arrive in order.
 */
#region Using

using System;
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.Frames.Video;
using Basic.Data;
using Basic.DateTimes;
using Basic.Device;
using Basic.Device.CameraService;
using Basic.Diagnostics.EventHandling;
using Basic.EventHandling;
using MideDor.DevCon.CALLEVEL.NVR.NVR_0840.Video;
using Ltv_0840_ProtocolBuilding;
using Ltv_0840_ProtocolParsing;

#endregion

public
    class FrameReassembler
{
    private     byte[]                                  frameBuffer;
    private     int                                     bytesReceived;
    /// <summary>
    /// The size announced by the starting chunk. bytesReceived counts the payload bytes copied so
    /// far, and currentFrame is the starting chunk's header, or null when no frame is in progress.
    /// </summary>
    private     int                                     frameLength;
    private     int                                     channelIndex;
    private     NvrMediaFrame                           currentFrame;
    /// <summary>
    /// Kept by reference, so subscribers the caller adds to the list later still receive frames.
    /// </summary>
    private     List<FrameSubscriber3>                  subscribers;

    public FrameReassembler(
        List<FrameSubscriber3>                              subscribers,
        int                                                 channelIndex)
    {
        this.subscribers     = subscribers;
        this.channelIndex    = channelIndex;
        this.currentFrame    = null;
    }

    public virtual
        void ProcessChunk(
        ByteDataChunk                           chunk,
        byte                                    channel)
    {
        try
        {
            var     frame   = new NvrMediaFrame(chunk.Buffer, chunk.BeginOffset, chunk.Length, this.channelIndex);

            // A valid header restarts assembly even when the previous frame is incomplete. The
            // partial data is discarded, and the header's own payload becomes the first part of
            // the new frame.
            if (frame.IsValid)
            {
                // The expected total length comes from SequenceNumber.
                this.frameLength    = frame.SequenceNumber;
                this.frameBuffer    =
                    new byte[0];

                this.currentFrame   = frame;
                this.bytesReceived  = 0;
            }

            // Chunks that arrive while no frame is in progress are ignored.
            if (this.currentFrame != null)
            {
                // Data past the announced length drops the whole frame, and the next header starts
                // over.
                if (this.bytesReceived
                    +
                    frame.PayloadLength
                    >
                    this.frameLength)
                {
                    this.currentFrame   = null;

                    Logger.Log("34EB4440-0A18-4AF6-9D55-D241CDBB0CE9");

                    return;
                }

                if (this.bytesReceived
                    +
                    frame.PayloadLength
                    >
                    this.frameBuffer.Length)
                {
                    var     required    = this.bytesReceived + frame.PayloadLength;
                    // Growth doubles the buffer but never goes past frameLength. With frameLength
                    // 10000 and 1400-byte payloads the sizes run 1400, 2800, 5600, 10000. The
                    // check above keeps required at or below frameLength, so the cap never cuts
                    // below required.
                    var     newSize     = Math.Min(this.frameLength, Math.Max(this.frameBuffer.Length * 2, required));

                    Array.Resize(ref this.frameBuffer, newSize);
                }

                Buffer.BlockCopy(
                    chunk.Buffer,                                   frame.PayloadOffset,
                    this.frameBuffer,                               this.bytesReceived,
                    frame.PayloadLength);

                this.bytesReceived   += frame.PayloadLength;

                // The buffer never exceeds frameLength and always holds bytesReceived, so here it
                // is exactly frameLength bytes long. A header announcing zero length with no
                // payload dispatches an empty frame at once.
                if (this.bytesReceived
                    ==
                    this.frameLength)
                {
                    // Subscribers get a fresh array, and the header chunk's frame is passed along
                    // as the metadata.
                    var byteCopy = new byte[this.frameBuffer.Length];
                    System.Buffer.BlockCopy(this.frameBuffer, 0, byteCopy, 0, this.frameBuffer.Length);
                    this.DispatchFrame(byteCopy, this.currentFrame);
                    this.currentFrame   = null;
                }
            }
        }
        catch (Exception      e)
        {
            // Errors are logged and swallowed. State set before the failure stays, so a half-built
            // frame can continue with the next chunk.
            Logger.WriteExceptionInfo(e, "2FCF13FE-094B-4DA9-94A0-3DD62FF54A0A");
        }
    }

    private void DispatchFrame(byte[] data, NvrMediaFrame frame)
    {
        // Every subscriber whose MediaType matches gets the same array. If none match, the frame
        // is dropped.
        foreach (var                                      subscriber   in this.subscribers)
        {
            if (subscriber.MediaType
                ==
                frame.MediaType)
            {
                subscriber.FrameHandler(
                    data,
                    frame);
            }
        }
    }
}
