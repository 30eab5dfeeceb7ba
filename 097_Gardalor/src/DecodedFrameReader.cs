/*
 * Polls a shared-memory buffer named after a reader id for frames written by the decoding server.
 * The metadata of each entry starts with a 4-byte status, and the rest is deserialized into a
 * frame only when that status is OK. When nothing is waiting, TryRead returns false with a Queued
 * result. A corrupted buffer is turned into DecodedFrameReaderException.
 */
using System;
using System.Runtime.InteropServices;
using QuabeTec.DecodingServer.ClientSide.DecodingClient.DecodedFramesReading;
using QuabeTec.DecodingServer.Common.Serializing;
using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.DecodingProviding;
using Gardalor.DecodingSystem;

class DecodedFrameReader
{
    private readonly DecodedFrameSerializer _serializer;
    private readonly ISharedMemoryReader _reader;


    public DecodedFrameReader(Guid readerId, Int32 bufferSize, Int32 buffersCount, ISharedMemoryFactory buffersFactory)
    {
        if (readerId == Guid.Empty) {
            throw new ArgumentException("readerId");
        }

        if (buffersFactory == null) {
            throw new ArgumentNullException("buffersFactory");
        }

        _serializer = new DecodedFrameSerializer();
        // The buffer size and count come from the caller and must match the existing buffer named
        // "DecodedFrames_" plus the id in "N" format.
        _reader = buffersFactory.
            OpenReader(
                String.Format("{0}{1:N}", (Object)"DecodedFrames_", (Object)readerId),
                SharedMemoryFileMode.OpenExisting,
                bufferSize,
                buffersCount
            );
    }


    public void Close()
    {
        _reader.Dispose();
    }


    /// <summary>
    /// Returns true with the read result when an entry was available, and disposes its session
    /// afterwards; otherwise it returns false.
    /// </summary>
    public Boolean TryRead(out DecodedFrameResult result)
    {
        try {
            IDecodingSession session;
            if (_reader.
                    TryRead(out session)) {
                using (session) {
                    result = ReadResult(session);
                }

                return true;
            }
            // The out value must be assigned, so the empty case reports Queued with no frame.
            result = new DecodedFrameResult(DecodedFrameStatus.Queued, null);
        } catch (SharedMemoryAccessException ex) {
            throw new DecodedFrameReaderException(
                "Файл разрушен сервером декодирования. Скорей всего сервер декодирования перезапустился.",
                ex
                );
        }

        return false;
    }


    private DecodedFrameResult ReadResult(IDecodingSession session)
    {
        DecodedFrameStatus status;
        using (var buffer = session.GetMetadata()) {
            // Metadata too short to hold the 4-byte status is treated as Queued rather than read
            // past its end.
            if (buffer.Length < 4) {
                return new DecodedFrameResult(DecodedFrameStatus.Queued, null);
            }

            // The status is read as a native-endian Int32 from the start of the metadata.
            status = (DecodedFrameStatus)Marshal.ReadInt32(buffer.Pointer);
        }

        if (status == DecodedFrameStatus.OK) {
            // Skip(4) gives a view that starts after the status, and only that part is passed to
            // the frame deserializer.
            using (var frameSession = session.Skip(4)) {
                try {
                    return new DecodedFrameResult(
                        status,
                        _serializer.Deserialize(frameSession)
                        );
                } catch (DecodedFrameSerializerException ex) {
                    throw new DecodedFrameReaderException("Ошибка при десериализации кадра", ex);
                }
            }
        }

        // Any status other than OK is returned without a frame.
        return new DecodedFrameResult(status, null);
    }
}
