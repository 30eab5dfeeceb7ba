/*
 * Reads a stream of length-prefixed packets and rebuilds frames that are delimited by start and
 * end markers and may span packets. Each frame's payload and an accumulated timestamp are raised
 * through FrameReceived. ReadLoop reads a 32-byte header and then the packet body, and hands the
 * body to ProcessPacket, which joins it to bytes left over from earlier packets and cuts out each
 * complete frame. ProcessFrame checks the frame type and the header size, logs breaks in the
 * sequence numbers, and turns the header's millisecond counter into time elapsed since the first
 * frame. The parsing state lives in unlocked fields shared by every call, so each instance should
 * run one ReadLoop at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gardalor;
using MideDor.DevCon.GarvoLix.Models.GarvoLix_R04_08_LB.Archive.ArchiveException;

public class FrameReader2 : IDisposable
{
    // Буфер для анализа заголовка (32 байта)
    private const int HeaderSize = 32;

    private static readonly byte[] FrameStartMarker = new byte[] { 0x5a, 0x4c, 0x41, 0x56 }; // ZLAV
    private static readonly byte[] FrameEndMarker = new byte[] { 0x7a, 0x6c, 0x61, 0x76 }; // zlav
    /// <summary>
    /// These three bytes, at the very start of a packet header, signal the end of the stream in
    /// place of a length.
    /// </summary>
    private static readonly byte[] EndOfFileMarker = new byte[] { 0xbb, 0x11, 0xee };

    private readonly System.IO.Stream _stream;
    private readonly Gardalor.IBytesMemoryManager _memoryManager;
    private readonly byte[] _headerBuffer = new byte[HeaderSize];
    /// <summary>
    /// Holds the bytes not yet matched to a complete frame, which ProcessPacket prepends to the
    /// next packet.
    /// </summary>
    private Gardalor.IReferencedBytes _remainder;
    private System.TimeSpan _elapsed;
    private int? _lastTimestamp;
    private uint? _lastSequenceNumber;

    /// <summary>
    /// Tells whether _remainder is live, because _remainder is not set to null after it is consumed
    /// and disposed.
    /// </summary>
    private bool _hasRemainder;
    public event EventHandler<FrameReceivedEventArgs3> FrameReceived;

    /// <summary>
    /// Gives the bytes to skip before the payload, counted from the first byte of the start marker.
    /// </summary>
    private static readonly
        Dictionary<FrameType, int> HeaderSizes = new Dictionary<FrameType, int>
        {
            {FrameType.IFrame, 36},
            {FrameType.PFrame, 24}
        };

    /// <summary>
    /// The type byte sits at frame offset 4, right after the 4-byte start marker.
    /// </summary>
    private enum FrameType : byte
    {
        IFrame = 0xfd,
        PFrame = 0xfc
    }

    public FrameReader2(System.IO.Stream stream, Gardalor.IBytesMemoryManager memoryManager)
    {
        _stream = stream;
        _memoryManager = memoryManager;
    }

    /// <summary>
    /// Cancellation is checked only between packets, so a blocked read delays the exit, and an
    /// EndOfFileException from ReadPacketLength ends the loop by propagating to the caller.
    /// </summary>
    public void ReadLoop(System.Threading.CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            int length = ReadPacketLength();
            using (Gardalor.IReferencedBytes packet = _memoryManager.CreateReferencedBytes(length))
            {
                StreamHelper.ReadFully(_stream, packet.Buffer,
                    packet.Offset, length);
                ProcessPacket(packet);
            }
        }
    }

    /// <summary>
    /// Returns a new buffer that the caller must dispose; neither input is disposed here.
    /// </summary>
    private Gardalor.IReferencedBytes Concat(Gardalor.IReferencedBytes first, Gardalor.IReferencedBytes second)
    {
        Gardalor.IReferencedBytes result = _memoryManager.CreateReferencedBytes(first.Length + second.Length);
        System.Buffer.BlockCopy(first.Buffer, first.Offset, result.Buffer, result.Offset, first.Length);
        System.Buffer.BlockCopy(second.Buffer, second.Offset, result.Buffer, result.Offset + first.Length, second.Length);
        return result;
    }

    private void ProcessPacket(Gardalor.IReferencedBytes packet)
    {
        // In both branches, data is disposed at the end of this method, while the packet stays
        // owned by the using block in ReadLoop.
        Gardalor.IReferencedBytes data =
            _hasRemainder
                ? Concat(_remainder, packet)
                : packet.CreateReferencedBytesCopy();
        if (_hasRemainder)
        {
            _remainder.Dispose();
            _hasRemainder = false;
        }

        int position = data.Offset;
        int end = data.Offset + data.Length;

        while (position < end)
        {
            int available = end - position;
            int start = ByteSearch.IndexOf2(data.Buffer,
                FrameStartMarker, position, available);
            int finish = ByteSearch.IndexOf2(data.Buffer, FrameEndMarker,
                position, available);
            bool hasStart = start != -1;
            bool hasFinish = finish != -1;
            // An end marker found before the start marker belongs to no frame in view, so the
            // search is repeated from the start marker. For example, in "zlav..ZLAV..zlav" the
            // frame pairs with the second end marker.
            if (hasFinish && start > finish)
            {
                finish = ByteSearch.IndexOf2(data.Buffer, FrameEndMarker,
                    start, end - start);
                hasFinish = finish != -1;
            }

            // With no marker at all, every unscanned byte is kept, so a marker split across two
            // packets, such as "ZL" then "AV", is rejoined by the next Concat.
            if (!hasStart && !hasFinish)
            {
                int remainderOffset = position - data.Offset;
                _remainder = data.CreateSubReferencedBytes(remainderOffset, available);
                _hasRemainder = true;
                break;
            }

            // When a frame has started but not ended, the bytes from its start marker onward wait
            // for more data.
            if (hasStart && !hasFinish)
            {
                int remainderLength = end - start;
                int remainderOffset = start - data.Offset;
                _remainder = data.CreateSubReferencedBytes(remainderOffset, remainderLength);
                _hasRemainder = true;
                break;
            }

            // With only an end marker, the bytes up to and including it are dropped and the bytes
            // after it are kept.
            if (!hasStart)
            {
                int remainderOffset = finish + FrameEndMarker.Length - data.Offset;
                int remainderLength = end - (finish + FrameEndMarker.Length);
                _remainder = data.CreateSubReferencedBytes(remainderOffset, remainderLength);
                _hasRemainder = true;
                break;
            }

            // The frame includes the start marker but not the end marker; for example, start 10
            // and finish 110 give 100 bytes, and scanning resumes at 114. Offsets given to
            // CreateSubReferencedBytes are relative to data.Offset.
            int frameLength = finish - start;
            int frameOffset = start - data.Offset;

            using (Gardalor.IReferencedBytes frame = data.CreateSubReferencedBytes(frameOffset, frameLength))
            {
                ProcessFrame(frame);
            }

            position = finish + FrameEndMarker.Length;
        }

        data.Dispose();
    }

    private void ProcessFrame(Gardalor.IReferencedBytes frame)
    {
        FrameType frameType;
        bool isKnown = TryGetFrameType(frame, out frameType);
        if (!isKnown)
        {
            return;
        }

        // A frame shorter than its type's header is dropped without a log entry. A 24-byte P-frame
        // passes with an empty payload, and the length check keeps the reads at offsets 8 and 20
        // inside the frame.
        int headerSize = HeaderSizes[frameType];
        if (frame.Length < headerSize)
        {
            return;
        }

        CheckSequence(frame);
        System.TimeSpan timestamp = GetTimestamp(frame);
        // The payload is disposed as soon as the handlers return, so a handler must not use it
        // after returning.
        using (Gardalor.IReferencedBytes payload = frame.CreateSubReferencedBytes(headerSize, frame.Length - headerSize))
        {
            OnFrameReceived(payload, timestamp);
        }
    }

    private int ReadPacketLength()
    {
        StreamHelper.ReadFully(_stream, _headerBuffer, 0,
            HeaderSize);
        if (ByteSearch.IndexOf2(_headerBuffer,
                EndOfFileMarker, 0, EndOfFileMarker.Length) != -1)
        {
            throw new EndOfFileException();
        }

        // The packet length is a big-endian 16-bit value at header bytes 4 and 5, so it ranges
        // from 0 to 65535; for example, 0x01 0x2C gives 300.
        ushort length = (ushort) BigEndianReader.Instance()
            .ReadUInt16(_headerBuffer, 4);
        return length;
    }

    private bool TryGetFrameType(Gardalor.IReferencedBytes frame, out FrameType frameType)
    {
        // Reading offset 4 needs at least 5 bytes.
        if (frame.Length <= 4)
        {
            frameType = default(FrameType);
            return false;
        }

        frameType = (FrameType) frame[4];
        return frameType == FrameType.IFrame || frameType == FrameType.PFrame;
    }

    private void CheckSequence(Gardalor.IReferencedBytes frame)
    {
        uint sequenceNumber = BigEndianReader.Instance()
            .ReadUInt32(frame.Buffer, frame.Offset + 8);
        if (_lastSequenceNumber != null)
        {
            // With C#'s default unchecked arithmetic the subtraction wraps, so 4294967295 followed
            // by 0 gives 1 and counts as consecutive. A break is only logged, and tracking
            // continues from the new value.
            uint? difference = sequenceNumber - _lastSequenceNumber;
            uint expected = 1u;
            if (difference.GetValueOrDefault() != expected || difference == null)
            {
                string format = "Нарушение последовательности кадров, предыдущее значение {0}, текущее значение {1}";
                string message = string.Format(format, _lastSequenceNumber, sequenceNumber);
                Logger.LogError(message);
            }
        }

        _lastSequenceNumber = sequenceNumber;
    }

    private System.TimeSpan GetTimestamp(Gardalor.IReferencedBytes frame)
    {
        int timestamp = BigEndianReader.Instance()
            .ReadInt32(frame.Buffer, frame.Offset + 20);
        if (!_lastTimestamp.HasValue)
        {
            _lastTimestamp = timestamp;
        }

        // The first frame gives a delta of 0. The ushort cast keeps the difference modulo 65536
        // ms, so a 16-bit counter wrap from 65530 to 10 yields 16 ms.
        System.TimeSpan delta = System.TimeSpan.FromMilliseconds((ushort) (timestamp - _lastTimestamp));
        _lastTimestamp = timestamp;
        _elapsed += delta;
        return _elapsed;
    }

    private void OnFrameReceived(Gardalor.IReferencedBytes frame, System.TimeSpan timestamp)
    {
        // Copying the handler to a local keeps an unsubscribe between the null check and the call
        // from causing a null invocation.
        System.EventHandler<FrameReceivedEventArgs3> handler = FrameReceived;
        if (handler == null)
        {
            return;
        }

        FrameReceivedEventArgs3 args = new FrameReceivedEventArgs3(frame, timestamp);
        handler(this, args);
    }

    public void Dispose()
    {
        // Only the remainder is released; the stream and the memory manager stay with the caller.
        if (_remainder != null)
        {
            _remainder.Dispose();
        }
    }
}
