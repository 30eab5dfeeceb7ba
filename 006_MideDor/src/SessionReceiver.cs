/*
 * Receives a framed byte stream from a device on the data stream, rebuilds frames from it and
 * passes their payloads to subscribers chosen by a frame-type byte. A background thread keeps the
 * session alive over the separate command stream. The constructor registers a ClientSession for
 * the command stream under the session guid. KeepAliveLoop looks that session up on every cycle,
 * and Unsubscribe removes it. Start launches the keep-alive thread and then blocks in a read loop
 * until the data stream returns zero bytes or an exception is thrown. In that loop, a header that
 * starts with the marker gives the frame length, the whole frame is buffered, and its payload is
 * either sent at once or collected until the next frame that starts a new message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using Basic.Deprecated;

public class SessionReceiver : ReceiverBase
{
    private NetworkStream _commandStream;
    private StreamSettings3 _settings; //как коннектиться к устройству
    private List<FrameSubscriber> _subscribers; //подписчики на кадры данных.
    private Guid _sessionGuid; //guid этой сессии в терминах ltv
    private Thread _keepAliveThread; //поток который отправляет Keep-Alive каждые 30 секунд
    /// <summary>
    /// Volatile, so the keep-alive thread sees the value written by Unsubscribe or Start on another
    /// thread. The loop reads it only once per cycle, after each 30-second sleep.
    /// </summary>
    private volatile bool _stopKeepAlive; //останавливать ли поток отправки Keep-Alive

    public SessionReceiver(NetworkStream dataStream, NetworkStream commandStream, List<FrameSubscriber> subscribers, StreamSettings3 settings, Guid sessionGuid) : base(dataStream)
    {
        _commandStream = commandStream; //сохраняем поток в отдельной переменной для последующих команд к устройству, чтобы не блокировать
        _subscribers = subscribers;
        _settings = settings;
        _sessionGuid = sessionGuid;

        //Формируем фабрику потоков
        SubStreamExchangePlace<Guid, ClientSession>.AddIfNotExists(sessionGuid, new ClientSession(commandStream));

    }

    public void Unsubscribe() //отписаться от получения данных. вытащить соединение из фабрики
    {
        // The flag is set before the thread is stopped, so a loop that is still running leaves at
        // its next check.
        _stopKeepAlive = true; //остановить поток отправки Keep-Alive при закрытии потока
        ThreadHelper.StopThread(_keepAliveThread); //закрываем поток отправки Keep-Alive.
        SubStreamExchangePlace<Guid, ClientSession>.RemoveIfExists(_sessionGuid);
    }

    public void Start() //запустить поток опроса данных
    {
        _stopKeepAlive = false;
        _keepAliveThread = new Thread(KeepAliveLoop, ChunkSize); //запускаем отправку Keep-Alive
        _keepAliveThread.IsBackground = true;
        _keepAliveThread.Start();

        // Holds the joined payloads of a message that spans several frames. It starts at
        // BufferSize and grows when a payload does not fit.
        int accumulatorSize = BufferSize;
        byte[] accumulator = new byte[accumulatorSize];

        int accumulatedCount = 0; //количество сохраненных байт, готовых к отправке.
        FramePacket packet;
        // Frames are read in two passes at the same ReadPosition. The first pass, with this flag
        // false, reads the length. The second pass consumes the whole frame.
        bool headerRead = false; //- если есть сигнатура и мы решаем, что мы на новом фрейме.
        int frameLength = 0; //то что пришло в заголовке (+24)
        int bytesRead = 0; //прочитано байт за одну операцию


        // Ends when Read returns 0, which means the peer closed the stream. Start then returns.
        while ((bytesRead = this.Stream.Read(this.ReceiveBuffer, this.WritePosition, ChunkSize)) > 0)
        {
            this.WritePosition += bytesRead;
            this.AvailableBytes = this.WritePosition - this.ReadPosition;

            if (bytesRead <= 0)
            {
                throw new Exception("Ошибка чтения из сокета 1");
            }

            // On each pass, the data at ReadPosition either gives a frame length, is consumed as a
            // whole frame, or starts a search for the next marker.
            while (AvailableBytes >= FramePacket.HeaderSize)
            {
                byte[] signatureBytes = new byte[FramePacket.KeepAliveMarker.Length];
                Buffer.BlockCopy(ReceiveBuffer, ReadPosition, signatureBytes, 0, signatureBytes.Length);

                if (ByteSequenceSearch.SequenceEquals(signatureBytes, FramePacket.KeepAliveMarker)) //если верная сигнатура
                {
                    if (headerRead)
                    {
                        // Reads until the whole frame is buffered. When less than ChunkSize is
                        // free at the end of the buffer, the unread bytes move to the front, so
                        // the next read has room.
                        while (this.AvailableBytes < frameLength)
                        {
                            if (this.BufferSize - this.WritePosition < ChunkSize) //если достигли границы.
                            {
                                Buffer.BlockCopy(this.ReceiveBuffer, this.ReadPosition, this.ReceiveBuffer, 0, this.AvailableBytes); //копируем кадр в начало
                                this.ReadPosition = 0;
                                this.WritePosition = this.AvailableBytes;
                            }

                            //если нет границы, то просто читаем дальше.
                            bytesRead = this.ReadChunk(ChunkSize);
                            if (bytesRead <= 0)
                            {
                                throw new Exception("Ошибка чтения из сокета 2");
                            }
                        }

                        packet = new FramePacket(this.ReceiveBuffer, this.ReadPosition, frameLength);
                        // ReadPosition now points past the frame. The header tests below reach
                        // back by frameLength to the frame's first byte.
                        this.ReadPosition = this.ReadPosition + frameLength;
                        this.AvailableBytes = this.WritePosition - this.ReadPosition;

                        if (packet.Signature != FramePacket.SyncSignature)
                        {
                            throw new Exception("Сигнатура пакета не совпадаетс образцом!");
                        }

                        // Header bytes 20..23 equal to 00 00 01 FD or FC mark the start of a new
                        // message. Any payloads collected from earlier frames are sent first, and
                        // then this frame's payload starts a new collection. For example, FD,
                        // continuation, continuation, FD sends the first three payloads as one
                        // block when the second FD arrives.
                        if (ReceiveBuffer[this.ReadPosition - frameLength + 20] == 0
                            && ReceiveBuffer[this.ReadPosition - frameLength + 21] == 0
                            && ReceiveBuffer[this.ReadPosition - frameLength + 22] == 0x01
                            && (ReceiveBuffer[this.ReadPosition - frameLength + 23] == 0xFD || ReceiveBuffer[this.ReadPosition - frameLength + 23] == 0xFC))
                        //if PLC have next frame, and frame type 0xFDFD - accumulate 24+ lenght and add offset,
                        // and we havent sent prev frame - send it, else accumulate 24+ lenghth and add offset.
                        { //if PLC have next frame, and frame type 0xFDFD - accumulate 24+ lenght and add offset, and we havent sent prev frame - send it, else accumulate 24+ lenghth and add offset.
                            if (accumulatedCount > 0)
                            {
                                //if PLC have next frame, and frame type 0xFDFD - accumulate 24+ lenght and add offset, and we havent sent prev frame - send it
                                byte[] pending = new byte[accumulatedCount];
                                // The data is copied at its exact length, so DispatchFrame does
                                // not see the accumulator's spare bytes.
                                Buffer.BlockCopy(accumulator, 0, pending, 0, accumulatedCount);
                                this.DispatchFrame(pending);
                                accumulatedCount = 0;
                            }
                        }
                        else if (ReceiveBuffer[this.ReadPosition - frameLength + 20] == 0
                            && ReceiveBuffer[this.ReadPosition - frameLength + 21] == 0
                            && ReceiveBuffer[this.ReadPosition - frameLength + 22] == 0x01
                            && ReceiveBuffer[this.ReadPosition - frameLength + 23] == 0xFA)
                        {
                            //иначе, если фрейм 0xFAFA, то посылаем всё что есть без учета offset в 24 байта
                            byte[] payload = new byte[packet.Payload.Length];
                            // FA frames skip the accumulator. The payload after the header is sent
                            // alone, and any collected data stays in place. The continue skips the
                            // append below.
                            Buffer.BlockCopy(ReceiveBuffer, this.ReadPosition - frameLength + FramePacket.HeaderSize, payload, 0, payload.Length);
                            this.DispatchFrame(payload);
                            headerRead = false;
                            continue;
                        }

                        //если там actor и m-поступили байты данных, то проводим accumulate + full offset

                        EnsureCapacity(accumulator, ref accumulatorSize, accumulatedCount, packet.PayloadLength);
                        if (accumulator.Length < accumulatedCount + packet.PayloadLength)
                        {
                            Array.Resize(ref accumulator, Math.Max(accumulatorSize, accumulatedCount + packet.PayloadLength));
                            accumulatorSize = accumulator.Length;
                        }

                        // Every frame that is not FA ends up here, including continuation frames
                        // whose type bytes match neither test.
                        Buffer.BlockCopy(packet.Payload, 0, accumulator, accumulatedCount, packet.PayloadLength);
                        accumulatedCount += packet.PayloadLength;

                        headerRead = false;

                    }
                    else
                    {
                        // Reads a little-endian 32-bit payload length from header offsets 16..19
                        // and adds HeaderSize. For example, bytes 00 02 00 00 give 512 +
                        // HeaderSize.
                        frameLength = (ReceiveBuffer[this.ReadPosition + 16]
                        | (ReceiveBuffer[this.ReadPosition + 17] << 8)
                        | (ReceiveBuffer[this.ReadPosition + 18] << 16)
                        | (ReceiveBuffer[this.ReadPosition + 19] << 24)) + FramePacket.HeaderSize;

                        // Rejects a negative sum from a high length byte, and any frame too large
                        // ever to fit in the receive buffer.
                        if (frameLength < FramePacket.HeaderSize || frameLength > this.BufferSize)
                        {
                            throw new Exception("Недопустимая длина пакета.");
                        }

                        // ReadPosition is not moved. The continue re-enters the loop at the same
                        // bytes, the marker matches again, and this time the frame branch runs.
                        headerRead = true;
                    }
                    continue;
                }

                //если сигнатура неверная - ищем заново.
                int index = ByteSequenceSearch.IndexOfSequence(this.ReceiveBuffer, FramePacket.KeepAliveMarker, this.ReadPosition, this.AvailableBytes);
                if (index != -1)
                {
                    this.ReadPosition = index;
                    this.AvailableBytes = this.WritePosition - this.ReadPosition;
                    continue;
                }

                bool found = false;
                // No marker anywhere, so only the last marker-length bytes are kept. A marker
                // split across two reads may begin inside them.
                Buffer.BlockCopy(this.ReceiveBuffer, this.WritePosition - FramePacket.KeepAliveMarker.Length, this.ReceiveBuffer, 0, FramePacket.KeepAliveMarker.Length);

                this.ReadPosition = 0;
                this.WritePosition = this.AvailableBytes = FramePacket.KeepAliveMarker.Length;

                // Reads more data while the buffer can take a full chunk, stopping once the marker
                // appears. If the buffer fills without a marker, the exception below ends Start.
                while (!found && this.BufferSize - this.WritePosition >= ChunkSize)
                {
                    bytesRead = this.Stream.Read(this.ReceiveBuffer, this.WritePosition, ChunkSize);
                    if (bytesRead <= 0)
                    {
                        throw new Exception("Ошибка чтения из сокета 2");
                    }
                    this.WritePosition += bytesRead;
                    this.AvailableBytes = this.WritePosition - this.ReadPosition;

                    index = ByteSequenceSearch.IndexOfSequence(this.ReceiveBuffer, FramePacket.KeepAliveMarker, this.ReadPosition, this.AvailableBytes);
                    if (index != -1)
                    {
                        this.ReadPosition = index;
                        this.AvailableBytes = this.WritePosition - this.ReadPosition;
                        found = true;
                    }
                }

                if (!found)
                {
                    throw new Exception("Не найден следующий пакет.");
                }

            }

            if (AvailableBytes != 0)
            {
                // Fewer than HeaderSize bytes remain. They move to the front so the next Read
                // appends directly after them.
                Buffer.BlockCopy(this.ReceiveBuffer, this.ReadPosition, this.ReceiveBuffer, 0, this.AvailableBytes);
            }

            this.ReadPosition = 0;
            this.WritePosition = this.AvailableBytes;

            this.EnsureCapacity(ChunkSize);
        }
    }

    /// <summary>
    /// The type comes from byte index 3 of the data sent. For a collected message, that is the
    /// first frame's payload. An unknown type throws, and the exception leaves Start.
    /// </summary>
    private void DispatchFrame(byte[] data)
    {
        if (data[3] == 0xFC)
        {
            VideoDataFrame frame = new VideoDataFrame(data, 0, data.Length);
            this.NotifySubscribers(frame, data[3]);
            return;
        }
        if (data[3] == 0xFD)
        {
            AudioDataFrame frame = new AudioDataFrame(data, 0, data.Length);
            this.NotifySubscribers(frame, data[3]);
            return;
        }
        if (data[3] == 0xFA)
        {
            PayloadFrame frame = new PayloadFrame(data, 0, data.Length);
            this.NotifySubscribers(frame, data[3]);
            return;
        }
        throw new Exception("Не получается распознать типа кадра");
    }

    /// <summary>
    /// Each subscriber whose FrameType equals the type byte gets the payload, in list order. If
    /// none match, the frame is dropped.
    /// </summary>
    private void NotifySubscribers(VideoDataFrame frame, byte frameType) //тип C
    {
        foreach (FrameSubscriber subscriber in _subscribers) //перебираем подписчиков
        {
            if (subscriber.FrameType == frameType) //если получены данные для этого кадра
            {
                subscriber.DataReceived.Invoke(frame.Payload);
            }
        }
    }

    private void NotifySubscribers(AudioDataFrame frame, byte frameType) //тип D
    {
        foreach (FrameSubscriber subscriber in _subscribers) //перебираем подписчиков
        {
            if (subscriber.FrameType == frameType) //если получены данные для этого кадра
            {
                subscriber.DataReceived.Invoke(frame.Payload);
            }
        }
    }

    private void NotifySubscribers(PayloadFrame frame, byte frameType) //тип A
    {
        foreach (FrameSubscriber subscriber in _subscribers) //перебираем подписчиков
        {
            if (subscriber.FrameType == frameType) //если получены данные для этого кадра
            {
                subscriber.DataReceived.Invoke(frame.Payload);
            }
        }
    }

    private void KeepAliveLoop() //отправка Keep-Alive в отдельном потоке
    {
        // The message is built once before the loop, because the token and session id read from
        // _settings are used unchanged on every cycle.
        byte[] response = new byte[2048];
        int cnt = 0;
        byte[] xHead = new byte[] { 0xFF, 0x00, 0x00, 0x00 };
        byte[] xTail = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0xEE, 0x03, 0x35, 0x00, 0x00, 0x00, };
        byte[] yHead = new byte[] { 0x7B, 0x20, 0x22, 0x4E, 0x61, 0x6D, 0x65, 0x22, 0x20, 0x3A, 0x20, 0x22, 0x4B, 0x65, 0x65, 0x70, 0x41, 0x6C, 0x69, 0x76, 0x65, 0x22, 0x2C, 0x20, 0x22, 0x53, 0x65, 0x73, 0x73, 0x69, 0x6F, 0x6E, 0x49, 0x44, 0x22, 0x20, 0x3A, 0x20, 0x22, 0x30, 0x78 };
        byte[] yTail = new byte[] { 0x22, 0x20, 0x7D, 0x0A };

        // First part: the four head bytes, then AuthToken, then the fixed tail bytes.
        xHead = xHead.Concat(_settings.AuthToken).ToArray();
        xHead = xHead.Concat(xTail).ToArray();

        // The ASCII-encoded SessionId goes between the yHead and yTail bytes. That second part
        // follows the first in the message.
        byte[] yTmp = Encoding.ASCII.GetBytes(_settings.SessionId);
        byte[] yHead2 = yHead.Concat(yTmp).ToArray();
        byte[] yMsg = yHead2.Concat(yTail).ToArray();

        byte[] message = xHead.Concat(yMsg).ToArray();

        try
        {
            while (!_stopKeepAlive)
            {
                // The session is looked up on every cycle, so the cycle after Unsubscribe removes
                // the entry no longer finds it here.
                ClientSession session = SubStreamExchangePlace<Guid, ClientSession>.GetItem(_sessionGuid);
                if (session != null)
                {
                    lock (session.SyncRoot)
                    {
                        // A session without a stream ends the thread through return, not by
                        // skipping one cycle.
                        if (session.Stream == null) { return; }
                    }
                    // Writing and reading under the same lock keeps other code that locks SyncRoot
                    // from interleaving its traffic with this request and its reply.
                    lock (session.SyncRoot)
                    {
                        session.Stream.Write(message, 0, message.Length);

                        // Reads at most 87 bytes. Read may return fewer.
                        cnt = session.Stream.Read(response, 0, 87);
                    }
                }
                ThreadHelper.Sleep(30000); //30 seconds
            }
        }
        catch (Exception ex)
        {
            // Any failure is logged and ends the thread. It is not retried.
            Logger.Error("Ошибка при отправке Keep-Alive сообщения.\n" + ex.Message);
        }

    }

}
