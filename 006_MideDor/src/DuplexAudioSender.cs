/*
 * Sends audio back to a device over a network stream that is already open. On the caller's thread,
 * SendSoundFrame decodes each raw frame, cuts the result into 800-byte blocks, wraps each block in
 * an 8-byte header and queues it. A worker thread started by Start takes packets off the queue and
 * writes them to the stream while holding a lock object supplied by the constructor's caller,
 * pausing after each write. Stop ends the worker. Errors at every stage are logged and the
 * affected data is dropped.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

using Gardalor.Frames.Sound;

using Basic.Queues;

public class DuplexAudioSender
{
    #region Constants
    private const Int32 HeaderLength = 8;
    /// <summary>
    /// This is the payload size of every packet, the unit SplitFrame cuts decoded data into, and
    /// the size given to the decoder.
    /// </summary>
    private const Int32 FrameSize = 800;
    private const Int32 QueueCapacity = 16;
    private const Int32 SendDelay = 10;
    /// <summary>
    /// This caps, in milliseconds, each wait for a queued packet, so the worker goes back to its
    /// cancellation check.
    /// </summary>
    private const Int32 DequeueTimeout = 1000;
    #endregion

    #region Fields
    /// <summary>
    /// Writes don't interleave with other writers to the same stream only if those writers lock
    /// this same object.
    /// </summary>
    private Object syncRoot;
    private NetworkStream networkStream;
    private ThreadHelper workerThread;
    private DataQueue<byte[]> sendQueue;
    
    protected G711Decoder AudioBuffer = new G711Decoder(FrameSize);
    #endregion

    #region Constructors
    public DuplexAudioSender(NetworkStream b, Object c)
    {
        syncRoot = c;
        networkStream = b;
        sendQueue = new DataQueue<byte[]>(QueueCapacity, false, false);
    }
    #endregion

    public void Start()
    {
        try
        {
            workerThread = ThreadHelper.Start(SendLoop);
        }
        catch (ThreadAbortException)
        {
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "4F206514-B97E-47F4-B3B0-F9108D564E95");
        }
    }

    public void SendSoundFrame(RawSoundFrame b)
    {
        try
        {
            // A frame of any other type becomes null here. SplitFrame then fails on it, logs the
            // error and returns null, so nothing is queued.
            RawG711UFrame rawG711UFrame = b as RawG711UFrame;

            List<byte[]> frames = SplitFrame(rawG711UFrame);

            if (frames == null)
            {
                return;
            }

            foreach (var frame in frames)
            {
                Byte[] bytes = BuildPacket(frame);
                sendQueue.Enqueue(bytes);
            }
        }
        catch (ThreadAbortException)
        {
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошиба в процессе передачи звука");
        }
    }
    private List<byte[]> SplitFrame(RawG711UFrame b)
    {
        try
        {
            List<byte[]> frames = new List<byte[]>();
            Byte[] buffer = AudioBuffer.Decode(b.UndecodedRefData.Buffer, b.UndecodedRefData.Offset, b.UndecodedRefData.Length);
            // Integer division drops any partial block. A 2,000-byte decode, for example, yields
            // two 800-byte frames, and the last 400 bytes are not sent.
            Int32 framesCount = buffer.Length / FrameSize;

            for (Int32 i = 0; i < framesCount; i++)
            {
                Byte[] data = new Byte[FrameSize];
                Buffer.BlockCopy(buffer, i * FrameSize, data, 0, FrameSize);
          
                frames.Add(data);
            }

            return frames;
        }
        catch (ThreadInterruptedException)
        {
            return null;
        }
        catch (ThreadAbortException)
        {
            return null;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошиба в процессе обработки звукового кадра от хоста");
            return null;
        }
    }
    private Byte[] BuildPacket(Byte[] b)
    {
        try
        {
            // Each packet is 808 bytes. It starts with '$', channel 1 and a 2-byte length, as in
            // RTSP interleaved framing, followed by 0x0F 0x0F, a 2-byte payload length and then
            // the payload.
            Byte[] frame = new Byte[FrameSize + 8];
            Byte[] frameLength = BitConverter.GetBytes((Int16)FrameSize);
            // On a little-endian host, reversing gives big-endian order, so 800 is written as 0x03
            // 0x20. The outer length of 804 counts the four bytes after it plus the payload and is
            // written as 0x03 0x24.
            Array.Reverse(frameLength);
            Byte[] packetLength = BitConverter.GetBytes((Int16)(FrameSize + 4));
            Array.Reverse(packetLength);

            frame[0] = 0x24;
            frame[1] = 0x01;
            Buffer.BlockCopy(packetLength, 0, frame, 2, packetLength.Length);
            frame[4] = 0x0F;
            frame[5] = 0x0F;
            Buffer.BlockCopy(frameLength, 0, frame, 6, frameLength.Length);

            if (b == null)
            {
                return null;
            }

            Buffer.BlockCopy(b, 0, frame, 8, b.Length);

            return frame;
        }
        catch (ThreadAbortException)
        {
            return null;
        }
        catch (ThreadInterruptedException)
        {
            return null;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при конструировании пакета с дуплексным звуком");
            return null;
        }
    }

    private void SendLoop(WorkerContext b)
    {
        try
        {
            CancellationToken a = b.Token;

            while (!a.IsCancellationRequested)
            {
                Byte[] data = sendQueue.Dequeue(DequeueTimeout);

                // Null data is skipped and the loop goes back to checking the token.
                if (data != null)
                {
                    try
                    {
                        lock (syncRoot)
                        {
                            if (networkStream != null)
                            {
                                networkStream.Write(data, 0, data.Length);
                            }
                        }
                        ThreadHelper.Wait(SendDelay);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (ThreadInterruptedException)
                    {
                    }
                    catch (Exception)
                    {
                        // A failed write is logged and the loop moves on to the next packet; that
                        // packet is not retried.
                        Logger.Log("60B23EB5-C723-4A09-BE8A-F7ED97E5DC38");
                    }
                }
            }
        }
        catch (ThreadAbortException)
        {
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "5DC2BB2F-03BC-416F-8060-785D47C1EC92");
        }
    }

    public void Stop()
    {
        try
        {
            // The null-conditional call makes Stop do nothing if Start never set the worker.
            workerThread?.Stop();
        }
        catch (ThreadAbortException)
        {
        }
        catch (ThreadInterruptedException)
        {
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "A17180AF-FEB7-42EB-94C3-4ACEB430A495");
        }
    }
}
