/*
 * Consumes frames from a block ring in shared memory that a writer fills. Under the cross-process
 * handle lock, a read picks the busy block with the lowest head counter that is not already leased
 * here. It then wraps that block's payload in a MessageLease whose end action marks the block free
 * again. In-progress indexes let the scan skip leased blocks, and they let Dispose defer releasing
 * the buffer and lock until the last lease has ended.
 */
using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.DecodingProviding;
using Gardalor.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

class SharedMemoryReader : IDisposable, IFrameReader
{
    /// <summary>
    /// The handle lock's name is the buffer name plus _wh, the same name the writer builds, so both
    /// sides lock one object.
    /// </summary>
    public SharedMemoryReader(string name, int blockCount, int blockSize, SharedMemoryFileMode fileMode = SharedMemoryFileMode.Create)
    {
        m_writeHandleLock = new SharedMemoryHandle(name + "_wh", fileMode);
        m_slave = new SharedMemoryBuffer2(m_writeHandleLock, name, blockCount, blockSize, fileMode);
        m_blockSize = blockSize;
        m_blockIndexesInProgress = new ConcurrentDictionary<int, int>();
    }

    public ISharedImage ReadFrame(int timeOutMs, CancellationToken token)
    {
        int blockIndex = TryBeginRead(timeOutMs, token);
        return BeginReadFinishOn(timeOutMs, blockIndex);
    }

    /// <summary>
    /// Makes a single scan with a 5000 ms lock wait. Returns false and a null image when no busy
    /// block is found or a lock times out.
    /// </summary>
    public bool TryReadFrame(out ISharedImage outImage)
    {
        outImage = null;
        try
        {
            int blockIndex;
            if (TryBeginRead(5000, out blockIndex))
            {
                outImage = BeginReadFinishOn(5000, blockIndex);
                return true;
            }
        }
        catch (TimeoutException)
        { }
        return false;
    }

    private ISharedImage BeginReadFinishOn(int timeOutMs, int blockIndex)
    {
        m_blockIndexesInProgress.TryAdd(blockIndex, 0);
        IntPtr ptr = m_slave.GetDataPointer(blockIndex);
        // Each block starts with a 4-byte payload length, and the payload follows at ptr + 4.
        var size = MarshalUtil.ReadInt32(ptr);
        // A length outside 0..blockSize frees the block at once and then throws, for example a
        // length of 70000 with 65536-byte blocks.
        if (size < 0 || size > m_blockSize)
        {
            EndRead(timeOutMs, blockIndex)();
            throw new InvalidDataException("SharedMemoryReader->Read: frame size " + size + " exceeds block size " + m_blockSize);
        }
        var rd = new SharedMemoryAccessor(m_writeHandleLock, ptr + 4, size, m_slave.GetLockStatusPointer());

        var eFD = new NotifyEnd(EndRead(timeOutMs, blockIndex));

        return new MessageLease(rd, eFD);
    }

    /// <summary>
    /// The returned action marks the block free. Lock timeouts and access failures are swallowed,
    /// and the finally block drops the in-progress index and may complete a pending Dispose.
    /// </summary>
    private Action EndRead(int timeOutMs, int blockIndex)
    {
        return () =>
        {
            try
            {
                using (m_writeHandleLock.GetFrame(timeOutMs))
                {
                    m_slave.ValidateLockStatus();
                    MarshalUtil.WriteBytes(SharedMemoryBuffer2.FreeStatus, m_slave.GetStatusPointer(blockIndex));
                }
            }
            catch (SharedMemoryAccessException)
            {

            }
            catch (TimeoutException)
            {

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                int outKey;
                m_blockIndexesInProgress.TryRemove(blockIndex, out outKey);
                CheckAndDisposeIfNeed();
            }
        };
    }

    /// <summary>
    /// Polls every 8 ms until a block is found, the token is cancelled, or timeOutMs has passed
    /// since the first attempt. Each attempt's lock wait can itself take up to timeOutMs.
    /// </summary>
    private int TryBeginRead(int timeOutMs, CancellationToken token)
    {
        DateTime dt = DateTime.UtcNow;
        while (true)
        {
            token.ThrowIfCancellationRequested();

            if ((DateTime.UtcNow - dt).TotalMilliseconds > timeOutMs)
            {
                throw new TimeoutException("SharedMemoryWriter->Read");
            }

            int outIndex;
            if (TryBeginRead(timeOutMs, out outIndex))
            {
                return outIndex;
            }
            Thread.Sleep(8);
        }
    }

    private bool TryBeginRead(int timeOutMs, out int blockIndex)
    {
        using (m_writeHandleLock.GetFrame(timeOutMs))
        {
            m_slave.ValidateLockStatus();
            blockIndex = GetFirstReadBlockIndex();
        }
        return blockIndex != -1;
    }

    /// <summary>
    /// Picks the busy block with the smallest head counter, which is the earliest written. For
    /// example, counters 7, 5 and 9 on busy blocks 0–2 select block 1. Returns -1 when no block
    /// qualifies.
    /// </summary>
    private int GetFirstReadBlockIndex()
    {
        int outIndex = -1;
        int maxCounter = -1;
        for (int i = 0; i < m_slave.Capacity; i++)
        {
            if (!m_blockIndexesInProgress.ContainsKey(i))
            {
                var counter = MarshalUtil.ReadInt32(m_slave.GetHeadPointer(i));
                if (MarshalUtil.ReadByte(m_slave.GetStatusPointer(i)) == SharedMemoryBuffer2.BusyStatus[0])
                {
                    if ((outIndex == -1) || (maxCounter > counter))
                    {
                        outIndex = i;
                        maxCounter = counter;
                    }
                }
            }
        }
        return outIndex;
    }

    public void Dispose()
    {
        lock (m_sync)
        {
            m_disposed = true;
        }
        CheckAndDisposeIfNeed();
    }

    /// <summary>
    /// Buffer and lock are released only after Dispose has been called and no block is in progress;
    /// otherwise a later EndRead reaches this point.
    /// </summary>
    private void CheckAndDisposeIfNeed()
    {
        lock (m_sync)
        {
            if (!m_disposed)
            {
                return;
            }
        }
        if (!m_blockIndexesInProgress.Any())
        {
            m_slave.Dispose();
            m_writeHandleLock.Dispose();
        }
    }

    readonly QuabeTec.DecodingServer.IFrameSource m_writeHandleLock;
    readonly SharedMemoryBuffer2 m_slave;
    readonly int m_blockSize;

    readonly ConcurrentDictionary<int, int> m_blockIndexesInProgress;
    bool m_disposed;
    readonly object m_sync = new object();
}
