/*
 * Cuts a byte stream into marker-prefixed messages and passes a slice of each to a callback.
 * ProcessPackets reads blocks into the base class buffer and asks messageInfoCalculator for a
 * SegmentHeader over the unread bytes. When its Data matches beginCharacters, it waits until
 * RowCount bytes are buffered, calls analysePacket with the Offset/Stride slice and FillValue, and
 * then consumes the message. Otherwise it searches for the next beginCharacters, reading more as
 * needed, and throws ParsingException if none is found.
 */
using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel;
using System;
using System.IO;
using System.Threading;

[Obsolete("Следует пользоваться SingleParserV3", false)]
public class SingleParserV22 : FrameParserBase
{
    public override ParserType ParserType => GetParserType();

    public ParserType GetParserType()
    {
        return ParserType.SingleParserV2;
    }

    /// <summary>
    /// RequiredLength is the fewest unread bytes given to the cutter, and beginChars is the marker
    /// that both recognises and relocates message starts.
    /// </summary>
    public SingleParserV22(Stream stream, Func<ByteDataChunk, SegmentHeader> messageCutter, Action<ByteDataChunk, byte> analysePacket, int messageMinLength, byte[] beginChars)
    {
        InputStream = stream;
        this.messageInfoCalculator = messageCutter;
        this.analysePacket = analysePacket;
        RequiredLength = messageMinLength;
        beginCharacters = beginChars;
    }

    public virtual void ProcessPackets(CancellationToken cancellationToken)
    {
        SegmentHeader messageInfo = null;
        while (!cancellationToken.IsCancellationRequested)
        {
            ReadFromStream(ChunkSize);

            if (Count < RequiredLength)
                continue;

            while (Count >= RequiredLength)
            {
                DataChunk.BeginOffset = StartOffset;
                DataChunk.Length = Count;
                messageInfo = messageInfoCalculator(DataChunk);
                if (ByteSearch.ArrayEquals(messageInfo.Data, beginCharacters))
                {
                    // RowCount is taken as the full message length, and anything above
                    // BufferCapacity could never be buffered whole.
                    if (messageInfo.RowCount < 0 || messageInfo.RowCount > BufferCapacity)
                    {
                        throw new ParsingException("Недопустимый размер пакета: " + messageInfo.RowCount);
                    }

                    // Reads go on until RowCount bytes from StartOffset are present, compacting
                    // unread bytes to the front whenever less than ChunkSize remains after
                    // DataEnd.
                    while (Count < messageInfo.RowCount)
                    {
                        if ((BufferCapacity - DataEnd) < ChunkSize)
                        {
                            System.Buffer.BlockCopy(Buffer, StartOffset, Buffer, 0, Count);
                            StartOffset = 0;
                            DataEnd = Count;
                        }
                        ReadFromStream(ChunkSize);
                    }

                    // The slice is taken before StartOffset moves. With StartOffset 100, Offset 4
                    // and Stride 16, analysePacket sees bytes 104–119.
                    DataChunk.BeginOffset = StartOffset + messageInfo.Offset;
                    DataChunk.Length = messageInfo.Stride;

                    analysePacket(DataChunk, messageInfo.FillValue);

                    // The whole message is consumed only after the callback returns.
                    StartOffset += messageInfo.RowCount;
                    Count = DataEnd - StartOffset;
                }
                else
                {
                    var nextMsgBeginIndex = ByteSearch.IndexOf(Buffer, beginCharacters, StartOffset, Count);
                    if (nextMsgBeginIndex != -1)
                    {
                        StartOffset = nextMsgBeginIndex;
                        Count = DataEnd - StartOffset;
                    }
                    else
                    {
                        var crushOcsaionBoolMarker = false;
                        // The last beginCharacters.Length bytes are kept so a marker split across
                        // two reads can still be matched once more data arrives.
                        System.Buffer.BlockCopy(Buffer, DataEnd - beginCharacters.Length, Buffer, 0, beginCharacters.Length);
                        StartOffset = 0;
                        DataEnd = Count = beginCharacters.Length;

                        // This refill loop does not check the cancellation token. It stops when
                        // crushOcsaionBoolMarker is set, the buffer lacks room for a full chunk,
                        // or a read returns 0.
                        while (!crushOcsaionBoolMarker && (BufferCapacity - DataEnd) >= ChunkSize)
                        {
                            var BytesRead = InputStream.Read(Buffer, DataEnd, ChunkSize);
                            if (BytesRead == 0)
                                break;
                            DataEnd += BytesRead;
                            Count = DataEnd - StartOffset;

                            nextMsgBeginIndex = ByteSearch.IndexOf(Buffer, beginCharacters, StartOffset, Count);
                            if (nextMsgBeginIndex != -1)
                            {
                                StartOffset = nextMsgBeginIndex;
                                Count = DataEnd - StartOffset;
                                crushOcsaionBoolMarker = true;
                            }
                        }

                        if (!crushOcsaionBoolMarker)
                        {
                            throw new ParsingException("Не найден следующий пакет.");
                        }
                    }
                }
            }

            // Leftover bytes of an incomplete message move to the buffer start before the next
            // outer read.
            if (Count != 0)
                System.Buffer.BlockCopy(Buffer, StartOffset, Buffer, 0, Count);
            StartOffset = 0;
            DataEnd = Count;
            PrepareBuffer(ChunkSize);
        }
    }
}
