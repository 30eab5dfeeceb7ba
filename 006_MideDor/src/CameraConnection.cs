/*
 * Receives a camera's media stream over a socket, cuts it into length-prefixed packets, joins
 * their payloads into frames and hands each frame to the callbacks registered for its type byte.
 * ControlSession.Start first launches a background thread that periodically writes a keep-alive
 * command and reads its reply, then runs the receive loop on the caller's thread. Both threads
 * take the same lock object around each socket read or write, and that lock is also published
 * through SubStreamExchangePlace under the keep-alive GUID. Stop ends the keep-alive thread and
 * removes that entry. CameraStreamProvider2 gives video and audio handlers to a SessionHandle:
 * video buffers are split at start codes and fed to a frame assembler, and audio buffers are
 * G.711-decoded and passed on as raw sound frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Video;
using Basic.Device.CameraService;
using Gardalor.Config;

/// <summary>
/// Connection values for one stream; the keep-alive thread puts AuthToken and SessionId into every
/// command it sends.
/// </summary>
public class StreamSettings3
{
    public v6StreamType VideoStreamType;
    public string SessionId;
    public string Address;
    public byte[] AuthToken;
    /// <summary>
    /// These bytes equal the fourth payload byte that Start and CreateMediaFrame test as literals:
    /// 0xFC and 0xFD start a new frame, and 0xFA marks a standalone packet.
    /// </summary>
    public byte[] VideoFrameMarkers = new byte[] { 0xFC, 0xFD };
    public byte[] MetadataMarker = new byte[] { 0xFA };
}

public class ControlSession : ReceiverBase
{
    /// <summary>
    /// Only the keep-alive thread writes to and reads from this stream; the receive loop reads the
    /// stream given to the base class.
    /// </summary>
    private NetworkStream netstream;
    private StreamSettings3 parameters;
    private List<StreamParameters> streamParams;
    private System.Guid keepAliveParamsGuid;
    private Thread threadKeepAlive;
    /// <summary>
    /// Set by Stop and polled by the keep-alive loop before each write; volatile so a change made
    /// on the caller's thread is seen by the background thread.
    /// </summary>
    private volatile bool threadLock;
    /// <summary>
    /// Shared with the ClientSession registered under keepAliveParamsGuid, so code that looks up
    /// that session can serialise socket access with this class.
    /// </summary>
    private readonly object lockNetstream;

    public ControlSession(NetworkStream stream, NetworkStream netstream, List<StreamParameters> streamParams,
        StreamSettings3 parameters, System.Guid keepAliveParamsGuid) : base(stream) //Передаем поток в базовый класс 
    {
        this.netstream = netstream;
        this.streamParams = streamParams;
        this.parameters = parameters;
        this.keepAliveParamsGuid = keepAliveParamsGuid;
        ClientSession KeepAliveParamsPlace = new ClientSession(netstream);
        lockNetstream = KeepAliveParamsPlace.Locker;
        SubStreamExchangePlace<System.Guid, ClientSession>.AddIfNotExists(keepAliveParamsGuid, KeepAliveParamsPlace);
    }

    public void Stop()
    {
        threadLock = true; //Останавливаем поток, отправляющий команды Keep-Alive
        ThreadHelper.Join(threadKeepAlive); //Ждем, когда поток остановится
        SubStreamExchangePlace<System.Guid, ClientSession>.RemoveIfExists(keepAliveParamsGuid); //Удаляем ключ keepAliveParamsGuid
    }

    public void Start()
    {
        // Reset before starting, so a session that was stopped can run again.
        threadLock = false;
        threadKeepAlive = new Thread(ThreadKeepAliveSend, minReadSize);
        threadKeepAlive.IsBackground = true;
        threadKeepAlive.Start();

        int intArrayLength = withhinFrameBufferSize; //Начальный размер массива для сборки кадра
        // Holds packet payloads until the next frame-start packet arrives; totalFrameDataSize is
        // how much of it is filled.
        byte[] totalFrameByteArray = new byte[intArrayLength];
        int totalFrameDataSize = 0;

        FramePacket frame;
        // frameHeaderFounded and frameSize carry state between passes of the inner loop: one pass
        // reads a header's length, and the next pass consumes the whole packet.
        bool frameHeaderFounded = false;
        int frameSize = 0;
        int readedCount = 0;

        lock (lockNetstream)
        {
            readedCount = stream.Read(garbageBuffer, countWrited, minReadSize);
        }

        // Each pass appends the new bytes, parses every complete packet, moves the remainder to
        // the front of the buffer and reads again; a read of zero ends the session with
        // SubStreamException.
        while (readedCount > 0)
        {
            countWrited = countWrited + readedCount;
            dataInBufferCount = countWrited - readCount;

            if (readedCount <= 0)
                throw new Exception("Ошибка чтения из сокета 1");

            while (dataInBufferCount >= FramePacket.headerLength) //Пока размер данных в буфере не меньше размера заголовка (равно 20) код работает
            {
                byte[] check = new byte[FramePacket.KeepAliveMarker.Length]; //Маркер начала пакета
                Buffer.BlockCopy(garbageBuffer, readCount, check, 0, check.Length); //Копируем байты из буфера, начиная с readCount, в массив check

                if (ByteSequenceSearch.CheckArrays(check, FramePacket.KeepAliveMarker)) //Если массив check соответсвует маркеру пакета
                {
                    if (frameHeaderFounded) //Если заголовок найден
                    {
                        // Exits only once dataInBufferCount reaches frameSize, so it relies on
                        // ReadData advancing the buffer counters after each read.
                        while (dataInBufferCount < frameSize) //если размер данных в буфере меньше размера пакета код работает
                        {
                            if (withhinFrameBufferSize - countWrited < minReadSize) //Если в буфере не хватает места для чтения, то
                            {
                                #region Reorganize buffer

                                Buffer.BlockCopy(garbageBuffer, readCount, garbageBuffer, 0, dataInBufferCount); //В начало массива занесет все данные
                                readCount = 0; //Обнулим значение чтения
                                countWrited = dataInBufferCount; //Количество записанных равно количеству имеющихся данных

                                #endregion Reorganize buffer
                            }

                            lock (lockNetstream)
                            {
                                readedCount = ReadData(minReadSize);
                            }

                            if (readedCount <= 0)
                                throw new Exception("Ошибка чтения из сокета 2");
                        }

                        // The constructor copies the payload out, so moving bytes in garbageBuffer
                        // later does not change frame.data.
                        frame = new FramePacket(garbageBuffer, readCount, frameSize);
                        // After this, readCount points at the next packet, so the checks below use
                        // readCount - frameSize + 20, which is the first payload byte of this
                        // packet.
                        readCount = readCount + frameSize;
                        dataInBufferCount = countWrited - readCount;

                        if (frame.signature != FramePacket.SyncSignature)
                            throw new Exception("Сигнатура пакета не совпадаетс образцом!");

                        //Начало нового кадра: отправляем собранный ранее кадр
                        if (garbageBuffer[readCount - frameSize + 20] == 0x0 && garbageBuffer[readCount - frameSize + 21] == 0x00 &&
                            garbageBuffer[readCount - frameSize + 22] == 0x01 && garbageBuffer[readCount - frameSize + 23] == 0xfd ||
                            garbageBuffer[readCount - frameSize + 20] == 0x0 && garbageBuffer[readCount - frameSize + 21] == 0x00 &&
                            garbageBuffer[readCount - frameSize + 22] == 0x01 && garbageBuffer[readCount - frameSize + 23] == 0xfc)
                        {
                            // A payload starting 00 00 01 FC or 00 00 01 FD closes the previous
                            // frame: the accumulated bytes are copied to an exact-size array and
                            // sent, and this packet's payload then starts the new frame below. On
                            // the first such packet nothing is accumulated yet, so nothing is
                            // sent.
                            if (totalFrameDataSize > 0)
                            {
                                byte[] CopyTotalFrameByteArray = new byte[totalFrameDataSize];
                                Buffer.BlockCopy(totalFrameByteArray, 0, CopyTotalFrameByteArray, 0, totalFrameDataSize);
                                CreateMediaFrame(CopyTotalFrameByteArray);
                                totalFrameDataSize = 0;
                            }
                        }

                        //Пакет без заголовка кадра
                        else if (garbageBuffer[readCount - frameSize + 20] == 0x0 && garbageBuffer[readCount - frameSize + 21] == 0x00 &&
                            garbageBuffer[readCount - frameSize + 22] == 0x01 && garbageBuffer[readCount - frameSize + 23] == 0xfa)
                        {
                            // A payload starting 00 00 01 FA is sent on its own and never joins
                            // the accumulated frame; continue goes straight back to the header
                            // scan.
                            byte[] audioFrameByteArray = new byte[frame.data.Length];
                            Buffer.BlockCopy(garbageBuffer, readCount - frameSize + FramePacket.headerLength, audioFrameByteArray, 0, frame.data.Length);
                            CreateMediaFrame(audioFrameByteArray);
                            frameHeaderFounded = false;
                            continue;
                        }

                        // Reached after a frame-start flush and for packets with no recognised
                        // prefix; in both cases the payload is appended to the current frame.
                        EnsureCapacity(totalFrameByteArray, ref intArrayLength, totalFrameDataSize, frame.dataLength);
                        // Example: 1000 bytes filled and a 600-byte payload in a 1024-byte array
                        // resize it to at least 1600 bytes.
                        if (totalFrameByteArray.Length < totalFrameDataSize + frame.dataLength)
                        {
                            Array.Resize(ref totalFrameByteArray, Math.Max(intArrayLength, totalFrameDataSize + frame.dataLength));
                            intArrayLength = totalFrameByteArray.Length;
                        }

                        //Собираем в кучу кадры, без заголовка кадра
                        Buffer.BlockCopy(frame.data, 0, totalFrameByteArray, totalFrameDataSize, frame.dataLength);
                        totalFrameDataSize += frame.dataLength;
                        // Cleared so the next pass reads a fresh header.
                        frameHeaderFounded = false;
                    }
                    else
                    {
                        // Little-endian 32-bit length from header bytes 16 to 19. For example,
                        // bytes 10 00 00 00 give 16, so frameSize becomes 36. The check keeps a
                        // whole packet within the receive buffer.
                        int packetDataLength = garbageBuffer[readCount + 16] | garbageBuffer[readCount + 17] << 8 |
                            garbageBuffer[readCount + 18] << 16 | garbageBuffer[readCount + 19] << 24;
                        if (packetDataLength < 0 || packetDataLength > withhinFrameBufferSize - FramePacket.headerLength)
                            throw new Exception("Некорректная длина пакета.");
                        frameSize = packetDataLength + FramePacket.headerLength;
                        // No bytes are consumed here; the next pass, with the flag set, waits for
                        // the whole packet and consumes it.
                        frameHeaderFounded = true;
                    }
                }
                else
                {
                    // Bytes before the next marker are skipped as garbage.
                    int LoadIndexOfSrcSignature = ByteSequenceSearch.IndexOfSequence(garbageBuffer, FramePacket.KeepAliveMarker, readCount, dataInBufferCount);
                    if (LoadIndexOfSrcSignature != -1)
                    {
                        readCount = LoadIndexOfSrcSignature;
                        dataInBufferCount = countWrited - readCount;
                    }
                    else
                    {
                        //Если нет сигнатуры, то данные дочитываются, пока есть место в буфере, иначе ошибка
                        bool isSignatureFounded = false;
                        // No marker was found, so only the last three bytes are kept at the front,
                        // because a marker may be split across two reads; everything else is
                        // dropped.
                        Buffer.BlockCopy(garbageBuffer, countWrited - FramePacket.KeepAliveMarker.Length, garbageBuffer, 0, FramePacket.KeepAliveMarker.Length);
                        readCount = 0;
                        countWrited = dataInBufferCount = FramePacket.KeepAliveMarker.Length;
                        // Stops as soon as a marker appears or the buffer has no room for another
                        // minReadSize read; a full buffer without a marker throws.
                        while (!isSignatureFounded && (withhinFrameBufferSize - countWrited >= minReadSize))
                        {
                            lock (lockNetstream)
                            {
                                readedCount = stream.Read(garbageBuffer, countWrited, minReadSize);
                            }
                            if (readedCount <= 0)
                                throw new Exception("Ошибка чтения из сокета 3");
                            countWrited = countWrited + readedCount;
                            dataInBufferCount = countWrited - readCount;
                            LoadIndexOfSrcSignature = ByteSequenceSearch.IndexOfSequence(garbageBuffer, FramePacket.KeepAliveMarker, readCount, dataInBufferCount);
                            if (LoadIndexOfSrcSignature != -1)
                            {
                                readCount = LoadIndexOfSrcSignature;
                                dataInBufferCount = countWrited - readCount;
                                isSignatureFounded = true;
                            }
                        }
                        if (!isSignatureFounded)
                        {
                            throw new Exception("Не найден следующий пакет.");
                        }
                    }
                }
            }

            // Moves the partial packet that remains to the front, so the next read appends after
            // it.
            if (dataInBufferCount != 0)
                Buffer.BlockCopy(garbageBuffer, readCount, garbageBuffer, 0, dataInBufferCount); //В начало массива занесет все данные
            readCount = 0; //Обнулим значение чтения
            countWrited = dataInBufferCount; //Количество записанных равно количеству имеющихся данных

            EnsureCapacity(minReadSize);

            lock (lockNetstream)
            {
                readedCount = stream.Read(garbageBuffer, countWrited, minReadSize);
            }

            // Stream.Read returns zero when the peer has closed the connection.
            if (readedCount == 0)
                throw new Basic.Device.CameraService.SubStreamException("{027B678D-0160-46E9-9828-5E1530FD0D6D}");
        }
    }

    private void CreateMediaFrame(byte[] mByteArray)
    {
        // Chooses by the fourth byte of the joined or standalone payload, the byte after the 00 00
        // 01 prefix tested in Start. Each frame class strips its own header, 16 or 8 bytes, before
        // the data is delivered.
        if (mByteArray[3] == 0xfc) //Для VideoDataFrame
        {
            VideoDataFrame camStream = new VideoDataFrame(mByteArray, 0, mByteArray.Length);
            ProcessORCamStream(camStream, mByteArray[3]);
        }
        else if (mByteArray[3] == 0xfd) //Для AudioDataFrame
        {
            AudioDataFrame camAudio = new AudioDataFrame(mByteArray, 0, mByteArray.Length);
            ProcessORCamAudio(camAudio, mByteArray[3]);
        }
        else if (mByteArray[3] == 0xfa) //Для PayloadFrame
        {
            PayloadFrame camPacketWithoutHeader = new PayloadFrame(mByteArray, 0, mByteArray.Length);
            ProcessORCamPacket(camPacketWithoutHeader, mByteArray[3]);
        }
        else
        {
            throw new Exception("Не получается распознать типа кадра");
        }
    }

    private void ProcessORCamStream(VideoDataFrame mMedia, byte type) //Передача данных подписчикам потока
    {
        // Every subscriber whose type equals the type byte gets the same data array; if none
        // matches, the frame is not delivered.
        foreach (var substr in streamParams)
        {
            if (substr.type == type)
                substr.action(mMedia.data);
        }
    }

    private void ProcessORCamAudio(AudioDataFrame mMedia, byte type) //Передача данных подписчикам потока
    {
        // Same matching rule as for video frames.
        foreach (var substr in streamParams)
        {
            if (substr.type == type)
                substr.action(mMedia.data);
        }
    }

    private void ProcessORCamPacket(PayloadFrame mMedia, byte type) //Передача данных подписчикам потока
    {
        // Same matching rule as for video frames.
        foreach (var substr in streamParams)
        {
            if (substr.type == type)
                substr.action(mMedia.data);
        }
    }

    private void ThreadKeepAliveSend()
    {
        // Replies are read into this buffer and not examined.
        byte[] answerBuffer = new byte[2048];
        byte[] value = { 0xFF, 0x00, 0x00, 0x00 };
        byte[] json = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xee, 0x3, 0x35, 0x00, 0x00, 0x00, 0x7b,
                        0x20, 0x22, 0x4e, 0x61, 0x6d, 0x65, 0x22, 0x20, 0x3a, 0x20, 0x22, 0x4b,
                        0x65, 0x65, 0x70, 0x41, 0x6c, 0x69, 0x76, 0x65, 0x22, 0x2c, 0x20, 0x22,
                        0x53, 0x65, 0x73, 0x73, 0x69, 0x6f, 0x6e, 0x49, 0x44, 0x22, 0x20, 0x3a,
                        0x20, 0x22, 0x30, 0x78 }; //Формируем json-команду

        byte[] jsonTail = { 0x22, 0x20, 0x7d, 0x0a }; //0x22, 0x20, 0x7d, - символы кавычки, пробела и скобки

        value = value.Concat(parameters.AuthToken).ToArray(); //Добавляем к заголовку токен
        value = value.Concat(json).ToArray(); //Добавляем к заголовку json-команду
        byte[] str = Encoding.ASCII.GetBytes(parameters.SessionId); //Кодируем идентификатор сессии в массив

        byte[] temp = value.Concat(str).ToArray(); //То же, что с value
        // The command is built once, from prefix, token, fixed command bytes, ASCII session id and
        // tail in that order, and is resent unchanged every cycle.
        byte[] data = temp.Concat(jsonTail).ToArray();

        try
        {
            // Each cycle writes the command, then reads up to 87 bytes of reply, each step under
            // the lock, then sleeps 30000 ms. The lock is released between the write and the read,
            // so the receive loop can read in between.
            while (!threadLock)
            {
                lock (lockNetstream)
                {
                    netstream.Write(data, 0, data.Length);  //Отправляет команду Keep-Alive, записывая её в NetworkStream
                }
                lock (lockNetstream)
                {
                    netstream.Read(answerBuffer, 0, 87); //Читает ответ из NetworkStream, записывая его в answerBuffer
                }
                ThreadHelper.Sleep(30000);
            }
        }
        catch (Exception exc)
        {
            Logger.AddToLog("Ошибка при отправке Keep-Alive сообщения.\n" + exc.Message);
        }

    }
}

/// <summary>
/// Base for providers that receive through a SessionHandle: SubscribeStreams registers the two
/// handlers below, and ReleaseResources stops the session.
/// </summary>
public abstract class CameraStreamProvider2 : RtpStreamProviderBase
{
    protected SessionHandle Session;
    protected G711Decoder AudioDecoder =
        new G711Decoder(RawG711UFrame.Granularity());

    public CameraStreamProvider2(ConnectionParameters conParams,
        SubStreamParameters subParams) : base(conParams, subParams)
    { }

    protected override bool ConnectCamera() //Проверяет, производится ли соединение
    {
        base.ConnectCamera();
        // Connection state comes from the session, not from the result of the base call.
        return Session.DuringConnection();
    }

    protected override void ReleaseResources() //При разрыве соединения
    {
        try
        {
            if (Session != null)
            {
                Session.Stop();
                Session = null;
            }
        }
        catch (Exception)
        {
            // Cleared even when Stop throws, so a repeated release does not call Stop again on the
            // same session; the exception still propagates.
            Session = null;
            throw;
        }
    }

    protected override void SubscribeStreams()
    {
        Session.Start(ProcessVideoData, OnAudioReceived);
    }

    protected virtual void ProcessVideoData(byte[] buffer)
    {
        if (buffer == null || buffer.Length == 0) //Поток пуст
        {
            throw new Basic.Device.CameraService.SubStreamException("Ошибка при обработке видео: достигнут конец потока данных");
        }

        // Splits at the start codes of the XVT1_Main format; each piece goes to the assembler
        // separately.
        List<byte[]> lst = FrameSplitter3.Split(buffer, FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.XVT1_Main));

        if (lst.Count > 0)
        {
            for (int i = 0; i < lst.Count - 1; i++)
            {
                FrameAssembler.SpliteFrame(lst[i], 0, lst[i].Length, false, StreamId, ref FrameIndex);
            }
            // Only the last piece is passed with true, which marks the end of this buffer's data;
            // if the split yields no pieces, nothing is assembled.
            FrameAssembler.SpliteFrame(lst[lst.Count - 1], 0, lst[lst.Count - 1].Length, true, StreamId, ref FrameIndex);
        }
    }

    protected virtual void OnAudioReceived(byte[] buffer)
    {
        if (buffer == null || buffer.Length == 0) //Поток пуст
        {
            throw new Basic.Device.CameraService.SubStreamException("Ошибка при обработке аудио: достигнут конец потока данных");
        }

        // The decoded samples are wrapped as a raw frame, processed by FrameProviderBase2 and then
        // passed to andMore.
        byte[] decompressedByteArray = AudioDecoder.Decode(buffer);
        RawSoundFrame audioFrame = new RawG711AFrame(ReferencedBytes.CreateReferencedBytesFrom(decompressedByteArray));

        FrameProviderBase2.ProcessRawFrame(audioFrame);
        base.andMore(audioFrame);

    }

}
