/*
 * Reads signature-framed packets from a video stream and passes each payload to a receive
 * callback, while worker threads serve the audio side. ReadFrames starts one thread that keeps
 * writing a fixed byte array to the LockedStream registered under the stream id. When a send
 * callback exists, it starts another that reads 512-byte audio packets for that callback. The
 * constructor registers the LockedStream and Stop removes it, and the shared bStop flag ends all
 * loops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Net.Sockets;

using Gardalor.RealTimeFrameProviding;

using Basic;
using Basic.Deprecated;
using Basic.Device.CameraService;

using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

/// <summary>
/// Подпоток аудио
/// </summary>
public class SocketPacketReader : StreamBufferReader
{
    /// <summary>
    /// Буфер для приема пакетов аудио
    /// </summary>
    List<PendingPacket2> rcvbuf;

    /// <summary>
    /// Поток передачи данных в проигрыватель
    /// </summary>
    ThreadHelper uiConnectorThread;
    /// <summary>
    /// Поток приема аудио с сервера звука
    /// </summary>
    ThreadHelper audioServerThread;

    /// <summary>
    /// Управляющий поток на сервер приема звука
    /// </summary>
    Stream audioServerConnectorStream;

    /// <summary>
    /// Флаг принудительной остановки
    /// </summary>
    volatile bool bStop = false;

    /// <summary>
    /// Идентификатор подтока
    /// </summary>
    Guid streamID = Guid.Empty;

    /// <summary>
    /// Действие для сообщения о готовности отправки аудио
    /// </summary>
    Action<byte[]> audioSendReadyAction;
    /// <summary>
    /// Действие для сообщения о готовности приема аудио
    /// </summary>
    Action<byte[]> audioRecieveReadyAction;

    /// <summary>
    /// Буфер для записей аудио
    /// </summary>
    byte[] audioToSendData;

    /// <summary>
    /// The video stream goes to the base reader. MinHeaderLength is set so ReadFrames never parses
    /// a header from fewer than HeaderSize bytes.
    /// </summary>
    public SocketPacketReader(
        Stream videoStream,
        Stream audioStream,
        Stream streamWriter,
        byte[] dataToWrite,
        Action<byte[]> recieveReadyAction,
        Action<byte[]> sendReadyAction,
        Guid id) : base(videoStream)
    {
        MinHeaderLength = VideoPacket4.HeaderSize;

        streamID = id;

        audioRecieveReadyAction = recieveReadyAction;
        audioSendReadyAction = sendReadyAction;
        audioServerConnectorStream = audioStream;
        audioToSendData = dataToWrite;

        // Registration under id lets uiconnectorthread find this writer later; Stop removes the
        // same id.
        SubStreamExchangePlace<Guid, LockedStream>.AddIfNotExists(
            id,
            new LockedStream(streamWriter));
    }

    /// <summary>
    /// Requires ReadFrames to have run first, because uiConnectorThread is only assigned there. The
    /// audio thread sees only bStop, checked before each packet.
    /// </summary>
    public void Stop()
    {
        bStop = true;
        uiConnectorThread.Stop();

        SubStreamExchangePlace<Guid, LockedStream>.RemoveIfExists(streamID);
    }

    public void ReadFrames(CancellationToken ct)
    {

        bStop = false;

        uiConnectorThread = ThreadHelper.Start(new WorkerCallback(uiconnectorthread));

        if (audioSendReadyAction != null)
        {
            audioServerThread = ThreadHelper.Start(new WorkerCallback(headconnectorthread));
        }
        // Without a receive callback, the method polls every three seconds until Stop or
        // cancellation, and only then reaches the read loop.
        if (audioRecieveReadyAction == null)
        {
            while (!bStop && !ct.IsCancellationRequested)
            {
                ThreadHelper.Wait(3000);
            }
        }

        int got = 0;
        // Each pass appends up to ReadChunkSize bytes after BufferEnd. The loop ends when the
        // stream returns zero bytes or cancellation is requested.
        while ((got = SourceStream.Read(Buffer, BufferEnd, ReadChunkSize)) > 0 && !ct.IsCancellationRequested)
        {
            BufferEnd += got;
            Available = BufferEnd - ReadPosition;
            if (got <= 0)
            {
                throw new Exception("Ошибка чтения из сокета 1");
            }

            if (Available < MinHeaderLength)
            {
                continue;
            }

            while (Available >= MinHeaderLength)
            {
                var packet = new VideoPacket4(Buffer, ReadPosition, VideoPacket4.HeaderSize);

                if (!ByteSearch.RangeEquals(packet.Signature, VideoPacket4.ExpectedSignature))
                {
                    int found = ByteSearch.IndexOf2(Buffer, VideoPacket4.ExpectedSignature, ReadPosition, Available);
                    if (found != -1)
                    {
                        ReadPosition = found;
                        Available = BufferEnd - ReadPosition;
                    }
                    else
                    {
                        bool bFound = false;
                        // No signature is in the data, so only the last signature-length bytes are
                        // kept, letting a signature split across two reads still be found. The
                        // buffer is then refilled from offset zero until a match appears, the
                        // stream ends, or less than a chunk of space remains; the last two cases
                        // throw.
                        System.Buffer.BlockCopy(Buffer, BufferEnd - VideoPacket4.ExpectedSignature.Length, Buffer, 0, VideoPacket4.ExpectedSignature.Length);
                        ReadPosition = 0;
                        BufferEnd = Available = VideoPacket4.ExpectedSignature.Length;
                        while (!bFound && BufferCapacity - BufferEnd >= ReadChunkSize)
                        {
                            got = SourceStream.Read(Buffer, BufferEnd, ReadChunkSize);
                            if (got <= 0)
                            {
                                break;
                            }
                            BufferEnd += got;
                            Available = BufferEnd - ReadPosition;
                            found = ByteSearch.IndexOf2(Buffer, VideoPacket4.ExpectedSignature, ReadPosition, Available);
                            if (found != -1)
                            {
                                ReadPosition = found;
                                Available = BufferEnd - ReadPosition;
                                bFound = true;
                            }
                        }
                        if (!bFound)
                        {
                            throw new Exception("Не найден следующий пакет.");
                        }
                    }
                    continue;
                }

                // A size that could never fit in the buffer cannot be a real packet. Parsing
                // retries from the next byte, where the signature check normally starts a fresh
                // search.
                if (packet.Size < 0 || packet.Size > BufferCapacity - VideoPacket4.HeaderSize)
                {
                    ReadPosition += 1;
                    Available = BufferEnd - ReadPosition;
                    continue;
                }

                // Reads until the whole packet is buffered. When less than a chunk of free tail
                // remains, the unread bytes are first moved to offset zero; a zero-byte read
                // throws.
                while (Available < packet.Size + VideoPacket4.HeaderSize)
                {
                    if (BufferCapacity - BufferEnd < ReadChunkSize)
                    {
                        System.Buffer.BlockCopy(Buffer, ReadPosition, Buffer, 0, Available);
                        ReadPosition = 0;
                        BufferEnd = Available;
                    }
                    got = ReadChunk(ReadChunkSize);
                    if (got <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 2");
                    }
                }

                // The header length skipped depends on PrevOffset: zero uses HeaderSize, and
                // anything else uses AlternateHeaderSize. For example, from ReadPosition 0 with
                // Size 100 and PrevOffset 0, ReadPosition becomes 100 + HeaderSize.
                if (packet.PrevOffset == 0)
                {
                    ReadPosition += packet.Size + VideoPacket4.HeaderSize;
                }
                else
                {
                    ReadPosition += packet.Size + VideoPacket4.AlternateHeaderSize;
                }

                Available = BufferEnd - ReadPosition;

                byte[] dataPacket = new byte[packet.Size];

                // The payload is the Size bytes just before the new ReadPosition, so in that
                // example it is copied from offset HeaderSize.
                System.Buffer.BlockCopy(Buffer, ReadPosition - packet.Size, dataPacket, 0, packet.Size);
                if (audioRecieveReadyAction != null)
                {
                    audioRecieveReadyAction(dataPacket);
                }
            }

            // Leftover bytes of an incomplete packet move to the buffer start so the next read
            // appends after them.
            if (Available != 0)
            {
                System.Buffer.BlockCopy(Buffer, ReadPosition, Buffer, 0, Available);
            }
            ReadPosition = 0;
            BufferEnd = Available;
            EnsureBufferSpace(ReadChunkSize);
        }
    }

    /// <summary>
    /// Reads fixed 512-byte audio packets from the audio server stream. An error in one packet is
    /// logged and the loop goes on, while a zero-byte read ends the thread.
    /// </summary>
    private void headconnectorthread(WorkerContext ss)
    {
        try
        {
            int gotall = 0;
            byte[] preldata = new byte[2048];
            AudioPacket mypacket;

            var ct = ss.Token;
            while (!bStop && !ct.IsCancellationRequested)
            {
                try
                {
                    gotall = 0;
                    // Read may return fewer bytes than asked, so this loops until 512 bytes are in
                    // preldata; only those first 512 of its 2048 bytes are used.
                    while (gotall < 512)
                    {
                        int got = audioServerConnectorStream.Read(preldata, gotall, 512 - gotall);
                        if (got <= 0)
                        {
                            return;
                        }
                        gotall += got;
                    }

                    mypacket = new AudioPacket(preldata, 0);
                    if (!ByteSearch.RangeEquals(mypacket.Signature, AudioPacket.ExpectedSignature))
                    {
                        throw new SubStreamException("Неверная сигнатура аудио пакета");
                    }


                    audioSendReadyAction(mypacket.Data);
                }
                catch (Exception e1)
                {
                    Logger.LogError2(e1, "Ошибка при получении аудио данных");
                }
            }
        }
        catch (Exception e2)
        {
            Logger.LogError2(e2, "Ошибка в потоке получения аудио");
        }
    }

    /// <summary>
    /// Writes audioToSendData to the LockedStream registered under streamID. It retries once a
    /// second until a write succeeds, then waits ten seconds and starts again, until bStop or
    /// cancellation.
    /// </summary>
    void uiconnectorthread(WorkerContext ss)
    {
        try
        {
            CancellationToken ct = ss.Token;
            bool bTryWrite = true;


            while (!bStop && !ct.IsCancellationRequested)
            {
                bTryWrite = true;

                while (bTryWrite && !ct.IsCancellationRequested)
                {
                    try
                    {
                        var vv = SubStreamExchangePlace<Guid, LockedStream>
                            .GetItem(streamID);
                        // A missing registration is not an error: the loop waits a second and
                        // looks again.
                        if (vv != null)
                        {
                            lock (vv.SyncRoot)
                            {
                                // A registered entry with no base stream ends the thread.
                                if (vv.BaseStream == null)
                                    return;
                            }

                            lock (vv.SyncRoot)
                            {
                                vv.BaseStream.Write(audioToSendData,
                                    0,
                                    audioToSendData.Length);
                            }
                            bTryWrite = false;
                        }
                    }
                    catch (IOException) {}
                    // An IOException from the write is ignored, so bTryWrite stays true and the
                    // write is retried after this one-second wait.
                    ThreadHelper.Wait(1000);
                }
                ThreadHelper.Wait(10000);
            }
        }
        catch (Exception) {}
    }



}
