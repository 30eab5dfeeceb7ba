/*
 * Reads serialized raw video frames from a shared memory region on a background thread and hands a
 * copy of each frame to every attached queue. The constructor creates the region, named from
 * readerId, and starts the thread. WorkCycle calls ReadFrame in a loop until Dispose cancels the
 * token, then disposes the shared memory reader on that thread. Each frame begins with a 32-bit
 * size: a frame that fits in the first block is deserialized straight from shared memory, and a
 * larger one is assembled block by block into a buffer from a byte memory manager. Queues are
 * added and removed by subscriber id in a ConcurrentDictionary while the thread enumerates it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using QuabeTec.DecodingServer.Common.Serializing;
using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.DecodingServer.Exceptions;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

internal class RawFramesReader : IDisposable, IRawFramesProvider
{
    private readonly IBytesMemoryManager _bytesMemoryManager;

    private readonly int _bytesBlockSize;

    private readonly RawFrameSerializer _frameSerializer;

    private readonly IFrameReader _sharedMemoryReader;

    private readonly int _readTimeoutInMillis;

    private readonly IMcLogger _log;

    private readonly Guid _sourceId;

    private readonly CancellationTokenSource _cts = new CancellationTokenSource();

    private readonly ConcurrentDictionary<Guid, IQueueWriter<FrameRef>> _subscribers =
        new ConcurrentDictionary<Guid, IQueueWriter<FrameRef>>();

    public Guid SourceId => _sourceId;

    /// <param name="sourceId">Идентификатор канала</param>
    /// <param name="readerId">Идентификатор конкретного клиента</param>
    public RawFramesReader(Guid sourceId, Guid readerId, int bytesBlockSize,
        ISharedMemoryFactory buffersFactory,
        IMcLogger errorsLogger)
    {
        if (sourceId == Guid.Empty)
        {
            throw new ArgumentException("sourceId");
        }

        if (readerId == Guid.Empty)
        {
            throw new ArgumentException("readerId");
        }

        if (buffersFactory == null)
        {
            throw new ArgumentNullException("buffersFactory");
        }

        if (errorsLogger == null)
        {
            throw new ArgumentNullException("errorsLogger");
        }

        _sourceId = sourceId;
        _bytesBlockSize = bytesBlockSize;
        _log = errorsLogger;
        _readTimeoutInMillis = (int)ServerConstants.MediumTimeout.TotalMilliseconds;
        _bytesMemoryManager = BytesMemoryManagerFactory.Create(16L * 1024 * 1024, 512 * 1024);
        _frameSerializer = new RawFrameSerializer(_bytesMemoryManager);

        _sharedMemoryReader = buffersFactory.CreateSharedMemoryReader($"RawFrames_{readerId:N}",
            SharedMemoryFileMode.Create, _bytesBlockSize, 5);

        // The thread starts before any queue is attached; frames read while no queue is attached
        // are deserialized and then dropped.
        var thread = new Thread(WorkCycle)
        {
            IsBackground = true,
            Name = $"RawFramesReading: {sourceId:D}"
        };
        thread.Start();
    }

    /// <summary>
    /// channelStreamType is not used; TryAdd keeps the first queue registered under a subscriber id
    /// and ignores later ones.
    /// </summary>
    public void AttachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId, IQueueWriter<FrameRef> queue)
    {
        _subscribers.TryAdd(subscrId, queue);
    }

    public void DetachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId)
    {
        // Removing an unknown id does nothing.
        _subscribers.TryRemove(subscrId, out IQueueWriter<FrameRef> q);
    }

    /// <summary>
    /// Only signals cancellation; the reading thread sees it in the loop condition or through the
    /// token passed to ReadFrame, and disposes the shared memory reader itself.
    /// </summary>
    public void Dispose()
    {
        _cts.Cancel();
    }

    private void WorkCycle()
    {
        try
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    // Each queue gets its own GetCopy of the frame, so the frame read here can be
                    // disposed when the loop ends.
                    using (var frame = ReadFrame(_cts.Token))
                    {
                        foreach (KeyValuePair<Guid, IQueueWriter<FrameRef>> subscriber in _subscribers)
                        {
                            subscriber.Value.Enqueue(frame.GetCopy());
                        }
                    }
                }
                catch (OperationCanceledException) //чтение прервано - останавливаем поток
                {
                    return;
                }
                catch (TimeoutException)
                {
                    //timeout при ожидании готовности блока в разделяемой памяти не говорит о  
                    //невозможности дальнейшего чтения, поэтому не останавливаем поток и просто продолжаем цикл
                }
                catch (Exception e)
                {
                    // Any other failure, including a RawFrameReaderException from a frame that
                    // fails to deserialize, is logged and reading goes on.
                    _log.LogInfoException(e, "Произошла непредвиденная ошибка при чтении сжатых кадров");
                }
            }
        }
        finally 
        {
            try
            {
                _sharedMemoryReader?.Dispose(); //освобождаем, если еще не освободили
            }
            catch (Exception e)
            {
                e.NoticeException("Произошла непредвиденная ошибка при чтении сжатых кадров 2");
            }
        }
    }

    /// <summary>
    /// With the 256*1024-byte blocks used by ClientCommandsProcessor, a size of 100000 is at most
    /// 262140, so the frame is deserialized from offset 4 of the block in place. A size of 600000
    /// is not, so a 600000-byte buffer is taken and filled from this block and the following ones.
    /// </summary>
    private FrameRef ReadFrame(CancellationToken token)
    {
        var size = 0;

        var readingBufferFrameOffset = 0;

        IReferencedBytes allFrameBytes;

        using (var buffer = _sharedMemoryReader.ReadFrame(_readTimeoutInMillis, token))
        using (var bytes = buffer.GetPlaneData())
        {
            var bytesPtr = bytes.Ptr;
                size = Marshal.ReadInt32(bytesPtr); //первый int значение - это размер сериализованного кадра

            if (size <= _bytesBlockSize - 4) //4 - размер первого int
            {
                using (var unsafeBytes = bytes.CreateSubBytes(4))
                {
                    return DeserializeFrame(unsafeBytes);
                }
            }

            allFrameBytes = _bytesMemoryManager.CreateReferencedBytes(size);
            readingBufferFrameOffset = allFrameBytes.Offset;

            // The first copy takes the whole block minus the size prefix, and the remaining count
            // drops by that amount.
            var frameBytesCount = bytes.Length - sizeof(int);
            
            Marshal.Copy(//первый блок данных копируем "отдельно", после размера данных
                bytesPtr + sizeof(int),
                allFrameBytes.Buffer, readingBufferFrameOffset, frameBytesCount);

            readingBufferFrameOffset += frameBytesCount;
            size -= frameBytesCount;
        }

        using (allFrameBytes) 
        {
            //читаем данные остальных блоков по одному
            while (size != 0)
            {
                // Runs until the remaining count is exactly zero. For 600000 bytes and 262144-byte
                // blocks, it copies 262140 and then 262144, and a last block carries the remaining
                // 75716.
                using (var buffer = _sharedMemoryReader.ReadFrame(_readTimeoutInMillis, token))
                using (var bytes = buffer.GetPlaneData())
                {
                    var blockBytesCount = bytes.Length;

                    Marshal.Copy(bytes.Ptr,
                        allFrameBytes.Buffer, readingBufferFrameOffset, blockBytesCount);

                    readingBufferFrameOffset += blockBytesCount;
                    size -= blockBytesCount;
                }
            }
            
                unsafe
                {
                  // fixed pins the managed buffer so that the pointer wrapped by UnsafeBytes stays
                  // valid during DeserializeFrame; allFrameBytes is released by the outer using
                  // after that returns.
                  fixed (byte* p = &allFrameBytes.Buffer[allFrameBytes.Offset])
                {
                    using (var unsafeBytes = new UnsafeBytes((IntPtr)p, allFrameBytes.Length))
                    {
                        return DeserializeFrame(unsafeBytes);
                    }

                }
            }
        }
    }

    private FrameRef DeserializeFrame(IUnsafeBytes unsafeBytes)
    {
        try
        {
            return _frameSerializer.Deserialize(unsafeBytes);
        }
        catch (RawFrameSerializerException e)
        {
            // Serializer errors are rethrown as RawFrameReaderException, with the original as the
            // inner exception.
            throw new RawFrameReaderException("An error is occured during deserialization", e);
        }
    }
    
}
