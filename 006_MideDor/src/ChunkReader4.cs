using System;
using System.IO;
using System.Threading;
using Basic.Data;

/// <summary>
/// Reads a camera's stream of headered packets (a signature, a fixed-length header, the payload): finds the signature,
/// lets the caller's parser read the header, reads the rest of the packet and hands it on with its channel byte. The
/// chunk handed on ends where the packet ends (BeginOffset = the packet's length) and is as long as its payload, as the
/// callers go back from its end to the payload (DevEverFocus.cs, EvFocusEpnProvider.cs, VdgHttpStream.cs).
/// </summary>
public class ChunkReader4
{
    private readonly Stream stream;
    private readonly Func<ByteDataChunk, ParsedChunk> parseHeader;
    private readonly Action<ByteDataChunk, byte> onPacket;
    private readonly int headerSize;
    private readonly byte[] signature;
    private byte[] buffer;

    public ChunkReader4(Stream stream, Func<ByteDataChunk, ParsedChunk> parseHeader, Action<ByteDataChunk, byte> onPacket, int headerSize, byte[] signature)
    {
        this.stream = stream;
        this.parseHeader = parseHeader;
        this.onPacket = onPacket;
        this.headerSize = headerSize;
        this.signature = signature;
    }

    /// <summary>
    /// Reads packets until the token is cancelled; the end of the stream throws EndOfStreamException.
    /// </summary>
    public void StartReceiving(CancellationToken token)
    {
        buffer = new byte[Math.Max(headerSize, 0x10000)];
        while (!token.IsCancellationRequested)
        {
            ReadExactly(0, headerSize);
            // Out of step: move on a byte at a time until the header starts with the signature.
            while (!StartsWithSignature())
            {
                Buffer.BlockCopy(buffer, 1, buffer, 0, headerSize - 1);
                ReadExactly(headerSize - 1, 1);
            }
            ParsedChunk packet = parseHeader(new ByteDataChunk(buffer, 0, headerSize));
            if (packet.TotalLength < headerSize || packet.HeaderLength + packet.PayloadGap + packet.PayloadLength > packet.TotalLength)
            {
                throw new InvalidDataException("Packet length is out of range: " + packet.TotalLength);
            }
            if (packet.TotalLength > buffer.Length)
            {
                Array.Resize(ref buffer, packet.TotalLength);
            }
            ReadExactly(headerSize, packet.TotalLength - headerSize);
            onPacket(new ByteDataChunk(buffer, packet.TotalLength, packet.PayloadLength), packet.ChannelId);
        }
    }

    private bool StartsWithSignature()
    {
        for (int i = 0; i < signature.Length; i++)
        {
            if (buffer[i] != signature[i])
            {
                return false;
            }
        }
        return true;
    }

    private void ReadExactly(int offset, int count)
    {
        while (count > 0)
        {
            int read = stream.Read(buffer, offset, count);
            if (read <= 0)
            {
                throw new EndOfStreamException("The camera closed the stream");
            }
            offset += read;
            count -= read;
        }
    }
}
