/*
 * Splits a camera byte stream into length-prefixed packets and hands the results to subscribers.
 * ReadFrames reads into the inherited buffer, cuts whole packets out of it and dispatches on the
 * packet's lower nibble. Type 0 is a complete block, types 1 and 3 append a fragment to a frame
 * being assembled, and type 2 appends the last fragment and completes the frame. Each completed
 * block goes to every callback whose tag list contains its tag. Its motion blocks go to
 * notifyRectangles unless its trailing flag is 1, and its flag bits always go to
 * nannyNotifyAction.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Basic.Parsing.TransportLevel;

/// <summary>
/// Класс, разбирающий поток пакетов камеры и раздающий полученные блоки подписчикам
/// </summary>
public class MjpegStreamReader : IChunkReaderInit
{
    List<TaggedCallback> desiredConnections;
    Func<bool> needToRestart;
    Action<MotionBlock[]> notifyRectangles;
    Action<byte[]> nannyNotifyAction;

    public override ParserType ParserKind
    {
        get { return ParserType.Custom; }
    }

    public MjpegStreamReader(Stream stream,

        List<TaggedCallback> desiredConnections,
        Func<bool> needToRestart,
        Action<MotionBlock[]> notifyRectangles,
        Action<byte[]> nannyNotifyAction)
    {
        this.stream = stream;
        this.desiredConnections = desiredConnections;
        remainingThreshold = PacketHeader.HeaderSize;
        this.needToRestart = needToRestart;
        this.notifyRectangles = notifyRectangles;
        this.nannyNotifyAction = nannyNotifyAction;
    }

    /// <summary>
    /// Чтение и разбор пакетов из потока
    /// </summary>
    public void ReadFrames(CancellationToken token)
    {
        var frameLength = 0;
        // streamOffset serves both as the starting size of the frame assembly array and, below, as
        // the limit the receive buffer is measured against.
        var frameCapacity = streamOffset;
        var frame = new byte[frameCapacity];
        TaggedBlock block;
        PacketHeader packet;
        var lengthKnown = false;
        int? restartTimer = null;
        var packetLength = 0;
        var bytesRead = 0;

        // Each read appends up to 102400 bytes at bufferLength, and bytesAvailable is what lies
        // unparsed between readPosition and bufferLength.
        while ((bytesRead = stream.Read(buffer, bufferLength, 102400)) > 0 && !token.IsCancellationRequested)
        {
            bufferLength += bytesRead;
            bytesAvailable = bufferLength - readPosition;

            if (bytesRead <= 0)
            {
                throw new Exception("Ошибка чтения из сокета 1");
            }

            // With fewer bytes than a header, no length can be read yet, so the loop waits for the
            // next read.
            if (bytesAvailable < PacketHeader.HeaderSize)
            {
                continue;
            }

            //Вырезка
            while (bytesAvailable >= PacketHeader.HeaderSize)
            {
                if (!lengthKnown)
                {
                    // The first two bytes are a big-endian length that includes the header, so
                    // 0x01 0x2C gives 300. A length below the header size or above the buffer's
                    // size can never be satisfied, so the stream is rejected with an exception.
                    packetLength = (0xFF00 & (buffer[readPosition] << 8)) | (0xFF & buffer[readPosition + 1]);
                    if (packetLength < PacketHeader.HeaderSize || packetLength > buffer.Length)
                    {
                        throw new Exception("Некорректная длина пакета");
                    }
                    lengthKnown = true;
                    // Loops back with the length known, and since bytesAvailable is unchanged,
                    // control goes straight on to filling the packet.
                    continue;
                }

                //Дочитываем пакет целиком
                while (bytesAvailable < packetLength)
                {
                    //Если размер данных для приёмного буфера приближается к его размеру, переносим данные в начало буфера
                    if (streamOffset - bufferLength < 102400)
                    {
                        // When fewer than 102400 bytes remain before streamOffset, the unparsed
                        // bytes are moved to the start so the next read has room.
                        Buffer.BlockCopy(buffer, readPosition, buffer, 0, bytesAvailable);
                        readPosition = 0;
                        bufferLength = bytesAvailable;
                    }
                    SafetyNetReadStepPosition(102400);

                    bytesRead = stream.Read(buffer, bufferLength, 102400);
                    if (bytesRead <= 0)
                    {
                        // If the stream ends mid-packet, the partial packet is dropped and reading
                        // stops without an error.
                        return;
                    }
                    bufferLength += bytesRead;
                    bytesAvailable = bufferLength - readPosition;
                }

                packet = new PacketHeader(buffer, readPosition, packetLength);
                // The header is built before this advance because it reads from the current
                // readPosition.
                readPosition += packetLength;
                bytesAvailable = bufferLength - readPosition;

                switch (packet.LowerNibble)
                {
                    case 0:
                        // Type 0 carries a whole block in one packet, tagged with the upper
                        // nibble.
                        block = new TaggedBlock(packet.Payload, 0, packet.Payload.Length, packet.UpperNibble);
                        foreach (var connection in desiredConnections)
                        {
                            if (connection.Tag.Contains(block.BlockTag))
                                connection.Handler(block.Data, block.BlockTag);
                        }
                        if (block.TrailingFlag != 1)
                            notifyRectangles(block.MotionBlocks);
                        nannyNotifyAction(block.FlagBits);
                        break;

                    case 1:
                    case 3:
                        // frame is passed by ref, so this call can swap in a different array
                        // before the payload is copied at frameLength.
                        SafetyNetReadStepPosition(ref frame, frameCapacity, frameLength, packet.Payload.Length);
                        Buffer.BlockCopy(packet.Payload, 0, frame, frameLength, packet.Payload.Length);
                        frameLength += packet.Payload.Length;
                        break;

                    case 2:
                        SafetyNetReadStepPosition(ref frame, frameCapacity, frameLength, packet.Payload.Length);
                        Buffer.BlockCopy(packet.Payload, 0, frame, frameLength, packet.Payload.Length);
                        frameLength += packet.Payload.Length;

                        // The assembled frame becomes one block, and frameLength is reset after
                        // dispatch so the next fragment starts a new frame.
                        block = new TaggedBlock(frame, 0, frameLength, packet.UpperNibble);
                        foreach (var connection in desiredConnections)
                        {
                            if (connection.Tag.Contains(block.BlockTag))
                                connection.Handler(block.Data, block.BlockTag);
                        }
                        if (block.TrailingFlag != 1)
                            notifyRectangles(block.MotionBlocks);
                        nannyNotifyAction(block.FlagBits);
                        frameLength = 0;
                        break;
                }

                // Cleared so the next iteration reads a fresh length prefix.
                lengthKnown = false;
            }

            //Переносим необработанный остаток в начало буфера
            if (bytesAvailable != 0)
            {
                // Only a tail shorter than a header can remain here, and it is moved to the buffer
                // start so the next read continues it.
                Buffer.BlockCopy(buffer, readPosition, buffer, 0, bytesAvailable);
            }
            readPosition = 0;
            bufferLength = bytesAvailable;
            SafetyNetReadStepPosition(102400);

            // restartTimer starts null and is checked once per read batch with a 25000 interval.
            // When it reports a timeout, needToRestart is called and reading continues.
            if (IntervalTimer.HasTimedOut(ref restartTimer, 25000d, false))
            {
                needToRestart();
            }
        }
    }
}
