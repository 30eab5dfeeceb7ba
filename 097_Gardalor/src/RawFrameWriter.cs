/*
 * Writes one FrameRef at a time into a shared-memory queue, opened by a name built from the writer
 * id, as a 4-byte Int32 length prefix followed by the serialized frame. A frame whose prefix and
 * payload fit in one queue slot is serialized straight into a reserved slot. A larger frame is
 * first serialized into a reusable managed buffer and then copied across as many consecutive slots
 * as needed. Timeout, shared-memory and serializer errors are rethrown as RawFrameWriterException,
 * and Close disposes the queue accessor.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;

using Gardalor.DecodingProviding;
using Gardalor.RealTimeFrameProviding;
using QuabeTec.DecodingServer.ClientSide.DecodingClient.RawFramesWriting;
using QuabeTec.DecodingServer.Common.Serializing;
using QuabeTec.DecodingServer.Common.SharedMemory;

internal class RawFrameWriter
{
    private readonly int _frameMemorySizeBytes;
    private readonly RawFrameSerializer _rawFrameSerializer;
    private readonly ISharedMemoryAccessor _queueSlot;
    private readonly int _writeTimeoutMillisec;
    /// <summary>
    /// Scratch buffer for frames too large for one slot; it only ever grows and is reused by every
    /// oversized write on this instance, so calls must not overlap.
    /// </summary>
    private byte[] _buffer = new byte[0];

    public RawFrameWriter(Guid writerId, int frameMemorySizeBytes, int maxFramesInQueue,
        TimeSpan writeTimeout, ISharedMemoryFactory buffersFactory)
    {
        if (writerId == Guid.Empty) throw new ArgumentException("writerId");
        if (buffersFactory == null) throw new ArgumentNullException("buffersFactory");

        _frameMemorySizeBytes = frameMemorySizeBytes;
        _writeTimeoutMillisec = (int)writeTimeout.TotalMilliseconds;
        var unsafeMemoryManager = BytesMemoryManagerFactory.Create(16L * 1024 * 1024, 512 * 1024);
        _rawFrameSerializer = new RawFrameSerializer(unsafeMemoryManager);
        // OpenExisting means the mapping named "RawFrames_" plus the id as 32 hex digits must
        // already exist; the accessor gets slots of frameMemorySizeBytes each, maxFramesInQueue of
        // them.
        _queueSlot = buffersFactory.CreateSharedMemoryAccessor("RawFrames_" + writerId.ToString("N"), SharedMemoryFileMode.OpenExisting, frameMemorySizeBytes, maxFramesInQueue);
    }

    /// <exception cref="RawFrameWriterException"></exception>
    public void WriteRawFrame(FrameRef frameRef, CancellationToken cancellationToken)
    {
        if (frameRef == null) throw new ArgumentNullException("frameRef");
        try
        {
            var frameLength = _rawFrameSerializer.GetSerializationSize(frameRef);
            // The extra 4 bytes hold the Int32 length prefix, so a 1000-byte frame needs 1004
            // bytes.
            var writingByteCount = frameLength + 4;
            // A record exactly equal to the slot size still takes the single-slot path.
            if (writingByteCount <= _frameMemorySizeBytes)
            {
                using (var slot = _queueSlot.Reserve(writingByteCount, _writeTimeoutMillisec, cancellationToken))
                using (var acc = slot.GetPlaneData())
                {
                    Marshal.WriteInt32(acc.Ptr, frameLength);
                    // The payload is serialized after the 4-byte prefix written just above.
                    using(var bytes = acc.CreateSubBytes(4))
                        _rawFrameSerializer.SerializeTo(frameRef, bytes);
                }
            }
            else
            {
                // Sized to frameLength only, because the prefix is written separately by
                // WriteBytesToSharedMemory.
                if(_buffer.Length < frameLength)
                    _buffer = new byte[frameLength];

                unsafe
                {
                    // Pinning keeps the array from moving while the serializer writes through the
                    // raw pointer.
                    fixed (byte* ptr = _buffer)
                    using (var bytes = new UnsafeBytes((IntPtr)ptr, frameLength))
                        _rawFrameSerializer.SerializeTo(frameRef, bytes);
                }
                WriteBytesToSharedMemory(frameLength, cancellationToken);
            }
        }
        catch (TimeoutException ex)
        {
            throw new RawFrameWriterException("Таймаут при записи сырого кадра", ex);
        }
        catch (SharedMemoryAccessException ex)
        {
            throw new RawFrameWriterException("Ошибка при записи сырого кадра, файл разрушен", ex);
        }
        catch (RawFrameSerializerException ex)
        {
            throw new RawFrameWriterException("Ошибка при десериализации сырого кадра", ex);
        }
    }

    public void Close()
    {
        _queueSlot.Dispose();
    }

    /// <summary>
    /// Splits prefix plus payload into slot-sized blocks, each reserved and released on its own.
    /// With 1000-byte slots and a 2500-byte frame, 2504 bytes go out as blocks of 1000 (prefix plus
    /// 996 payload), 1000 and 504, leaving offset at 996, 1996 and then 2500.
    /// </summary>
    private void WriteBytesToSharedMemory(int frameLength, CancellationToken cancellationToken)
    {
        var toWriteLength = frameLength + 4;
        var offset = 0;
        var isFirstBlock = true;
        while (toWriteLength > 0)
        {
            var blockLength = toWriteLength > _frameMemorySizeBytes ? _frameMemorySizeBytes : toWriteLength;
            using (var slot = _queueSlot.Reserve(blockLength, _writeTimeoutMillisec, cancellationToken))
            using (var acc = slot.GetPlaneData())
            {
                var ptr = acc.Ptr;
                int needToCopy;
                if (isFirstBlock)
                {
                    isFirstBlock = false;
                    // Only the first block carries the length prefix, which takes 4 of its bytes.
                    Marshal.WriteInt32(ptr, frameLength);
                    ptr += 4;
                    needToCopy = blockLength - 4;
                }
                else
                {
                    needToCopy = blockLength;
                }
                Marshal.Copy(_buffer, offset, ptr, needToCopy);
                offset += needToCopy;
            }
            toWriteLength = toWriteLength - blockLength;
        }
    }
}
