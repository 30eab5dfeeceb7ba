/*
 * Frames packets out of a byte stream and passes each payload to the matching callbacks. It shares
 * buffer state with its FrameStreamReader base: `buffer`, `readPosition`, `bufferEnd` and
 * `pendingBytes`. ReadChunk appends into that buffer. The loop runs until cancellation and throws
 * on a failed read, a wrong signature or a packet larger than the buffer. Each packet's payload is
 * copied into a fresh array and given to every route whose Tag equals the header's ChannelId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

public class VdgPacketReader : FrameStreamReader
{
    private List<ChunkRoute> routes;

    public VdgPacketReader(Stream stream, List<ChunkRoute> chunkRoutes)
        : base(stream)
    {
        routes = chunkRoutes;
        // A header is only parsed once at least 20 unread bytes are buffered.
        minimumScanLength = VdgPacketHeader2.HeaderSize;
    }

    public void ReadPackets(CancellationToken token)
    {
        int bytesRead = 0;
        while (!token.IsCancellationRequested)
        {
            // Cancellation is checked only between outer reads, so a blocked read delays it.
            if ((bytesRead = ReadChunk(ReadChunkSize)) <= 0)
                throw new Exception("Ошибка чтения из сокета 1");
            while (pendingBytes >= minimumScanLength)
            {
                var header = new VdgPacketHeader2(buffer, readPosition, VdgPacketHeader2.HeaderSize);
                if (header.Signature == VdgPacketHeader2.SyncMagic)
                {
                    // A packet longer than the whole buffer could never be held, so it is rejected
                    // before the wait loop.
                    if (header.TotalLength > bufferCapacity)
                        throw new Exception("Неверная длина Vdg пакета.");
                    while (pendingBytes < header.TotalLength)
                    {
                        // When less than one chunk of space remains at the end, unread bytes are
                        // moved to the front to make room.
                        if (bufferCapacity - bufferEnd < ReadChunkSize)
                        {
                            Buffer.BlockCopy(buffer, readPosition, buffer, 0, pendingBytes);
                            readPosition = 0;
                            bufferEnd = pendingBytes;
                        }
                        if ((bytesRead = ReadChunk(ReadChunkSize)) == 0)
                            throw new Exception("Ошибка чтения из сокета 2");
                    }
                    // After advancing, the payload is the last DataLength bytes before the new
                    // readPosition.
                    readPosition += header.TotalLength;
                    pendingBytes = bufferEnd - readPosition;

                    byte[] payload = new byte[header.DataLength];
                    Buffer.BlockCopy(buffer, readPosition - header.DataLength, payload, 0, header.DataLength);

                    // Routes sharing a Tag all receive the same array instance.
                    foreach (var route in routes)
                    {
                        if (route.Tag == header.ChannelId)
                        {
                            route.Callback(payload);
                        }
                    }
                }
                else
                {
                    throw new Exception("Неверный идентификатор Vdg пакета.");
                }

                // With fewer than 20 bytes left, the leftovers move to the front so the next
                // ReadChunk appends right after them.
                if (pendingBytes >= minimumScanLength)
                    continue;
                if (pendingBytes != 0)
                    Buffer.BlockCopy(buffer, readPosition, buffer, 0, pendingBytes);
                readPosition = 0;
                bufferEnd = pendingBytes;
            }
        }
    }
}
