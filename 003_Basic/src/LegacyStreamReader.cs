/*
 * Reads a byte stream into a buffer and cuts it into packets, each found by a sync marker and a
 * parsed header, then passes each payload with its type to the handler. ReadPackets loops without
 * end. It fills the buffer, parses headers from the unread window, waits for whole packets, moves
 * leftover bytes to the buffer start and rescans for the marker after bad data. It leaves only
 * through an exception, such as ParsingException for bad lengths or a lost marker.
 */
using System;
using System.IO;
using Basic.Data;
using Basic.Exceptions;

/// <summary>
/// <para>Проигрывает данные из потока постранично, складывает страницы в буфер <see cref="ByteDataChunk"/> и вызывает обработчик
/// принятого пакета.
/// </para>
/// </summary>
[Obsolete("Устарело от 20.01.2014", false)]
public class LegacyStreamReader : StreamReaderBase
{
    /// <summary>
    /// syncObject is locked around every read of the source, and skipHeaderBytes makes the payload
    /// start HeaderLength bytes after the packet start.
    /// </summary>
    public LegacyStreamReader(Stream stream, Func<ByteDataChunk, PacketHeader> parseHeader, Action<ByteDataChunk, byte> handlePacket, int readBlockSize, byte[] marker, object syncObject, bool skipHeaderBytes = false) : base(stream, parseHeader, handlePacket, readBlockSize, marker)
    {
        syncRoot = syncObject;
        skipHeader = skipHeaderBytes;
    }

    public override void ReadPackets()
    {
        PacketHeader header = null;
        while (true)
        {
            // Keeps filling until at least requiredSize bytes are unread, before any header is
            // parsed.
            do
            {
                lock (syncRoot)
                {
                    FillBuffer(readSize);
                }
            }
            while (available < requiredSize);

            while (available >= requiredSize)
            {
                // The chunk spans all unread bytes, so the header parser sees them from readOffset
                // on.
                chunk.BeginOffset = readOffset;
                chunk.Length = available;
                header = headerParser(chunk);
                if (ByteSearch.StartsWithMarker(header.Marker,
                                                                        syncMarker))
                {
                    long headerBytes = 0;
                    if (skipHeader)
                    {
                        headerBytes = header.HeaderLength;
                    }

                    // Rejects lengths that cannot fit. For example, HeaderLength 16, PayloadLength
                    // 1000 and PacketLength 1016 pass with skipHeader, but PacketLength 1010 fails
                    // because 16 + 1000 > 1010. A packet larger than the buffer could never be
                    // read in full.
                    if (header.PacketLength <= 0 ||
                        header.PacketLength > bufferSize ||
                        header.PayloadLength < 0 ||
                        headerBytes < 0 ||
                        headerBytes + header.PayloadLength > header.PacketLength)
                    {
                        throw new ParsingException("Некорректная длина пакета.");
                    }

                    while (available < header.PacketLength)
                    {
                        // When less than readSize of free space is left at the buffer end, the
                        // unread bytes move to the start. For example, bufferSize 65536,
                        // bufferFill 63000 and readSize 4096 leave 2536 bytes free, so the bytes
                        // are shifted.
                        if (bufferSize - bufferFill < readSize)
                        {
                            Buffer.BlockCopy(buffer, readOffset,
                                             buffer, 0, available);
                            readOffset = 0;
                            bufferFill = available;
                        }

                        lock (syncRoot)
                        {
                            FillBuffer(readSize);
                        }
                    }

                    var payloadOffset = readOffset;
                    if (skipHeader)
                    {
                        payloadOffset += header.HeaderLength;
                    }

                    chunk.BeginOffset = payloadOffset;
                    chunk.Length = header.PayloadLength;
                    // The chunk and buffer are reused for the next packet, so a handler that keeps
                    // the payload has to copy it.
                    packetHandler(chunk, header.PayloadType);
                    readOffset += header.PacketLength;
                    available = bufferFill - readOffset;
                }
                else
                {
                    // If the header marker does not match, skip ahead to the next marker in the
                    // unread bytes, if there is one.
                    var markerPosition =
                        ByteSearch.FindMarker(
                            buffer, syncMarker, readOffset,
                            available);
                    if (markerPosition != -1)
                    {
                        readOffset = markerPosition;
                        available = bufferFill - readOffset;
                    }
                    else
                    {
                        var found = false;
                        // With no marker in the buffer, keep only its last syncMarker.Length
                        // bytes, since a marker may begin there and end in data not yet read.
                        Buffer.BlockCopy(buffer,
                                         bufferFill - syncMarker.Length,
                                         buffer, 0, syncMarker.Length);
                        readOffset = 0;
                        bufferFill = syncMarker.Length;
                        available = bufferFill;
                        // Reads raw blocks straight from the source, appending and searching
                        // again, until a marker appears, the source returns zero bytes or less
                        // than readSize of buffer space is left.
                        while (!found &&
                               bufferSize - bufferFill >=
                               readSize)
                        {
                            int bytesRead;
                            lock (syncRoot)
                            {
                                bytesRead = source.Read(buffer,
                                                                      bufferFill, readSize);
                            }

                            if (bytesRead == 0)
                            {
                                break;
                            }

                            bufferFill += bytesRead;
                            available = bufferFill - readOffset;
                            markerPosition = ByteSearch.FindMarker(
                                buffer, syncMarker, readOffset,
                                available);
                            if (markerPosition != -1)
                            {
                                readOffset = markerPosition;
                                available = bufferFill - readOffset;
                                found = true;
                            }
                        }

                        if (!found)
                        {
                            throw new ParsingException("Не найден следующий пакет.");
                        }
                    }
                }
            }

            // Moves the leftover partial packet to the buffer start before the next fill.
            if (available != 0)
            {
                Buffer.BlockCopy(buffer, readOffset, buffer, 0,
                                 available);
            }

            readOffset = 0;
            bufferFill = available;
            ReleaseBuffer(readSize);
        }
    }
}
