/*
 * Produces frames into a block ring in shared memory. Each write finds the first free block while
 * holding the local monitor and the cross-process handle lock. It then fills the size header and
 * payload, stamps a sequence counter into the block head and sets the block's status to busy.
 * Reserve instead returns a lease onto the block, and the block is marked busy only when the
 * lease's end action runs.
 */
using QuabeTec.DecodingServer.Common.SharedMemory;
using Gardalor.Util;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;

class SharedMemoryWriter : IDisposable, ISharedMemoryAccessor
{
    public SharedMemoryWriter(string name, int blockCount, int blockSize, SharedMemoryFileMode fileMode = SharedMemoryFileMode.Create)
    {
        m_writeHandleLock = new SharedMemoryHandle(name + "_wh", fileMode);
        m_slave = new SharedMemoryBuffer2(m_writeHandleLock, name, blockCount, blockSize, fileMode);
    }

    /// <summary>
    /// Disposal is checked again inside the monitor because Dispose may run while the call is
    /// waiting for a block.
    /// </summary>
    public void Write(byte[] sourceBuf, int sourceBufOffset, int size, int timeOutMs, CancellationToken token)
    {
        ThrowIfDisposed();

        int blockIndex = TryBeginWrite(timeOutMs, token);

        lock (m_sync)
        {
            ThrowIfDisposed();

            using (m_writeHandleLock.GetFrame(timeOutMs))
            {
                MarshalUtil.WriteBytesWithSizeHeader(sourceBuf, sourceBufOffset, m_slave.GetDataPointer(blockIndex), size);
                // The head counter records write order, and the reader takes the busy block with
                // the smallest counter first.
                MarshalUtil.WriteInt32(m_counter, m_slave.GetHeadPointer(blockIndex));
                MarshalUtil.WriteBytes(SharedMemoryBuffer2.BusyStatus, m_slave.GetStatusPointer(blockIndex));
            }
        }
        m_counter++;
    }

    /// <summary>
    /// Only the size header is written now. The block stays free-flagged while the caller fills the
    /// lease, so the reader, which looks only for busy blocks, skips it.
    /// </summary>
    public ISharedImage Reserve(int size, int timeOutMs, CancellationToken token)
    {
        int blockIndex = TryBeginWrite(timeOutMs, token);

        IntPtr ptr;
        lock (m_sync)
        {
            ThrowIfDisposed();
            ptr = m_slave.GetDataPointer(blockIndex);
            MarshalUtil.WriteInt32(size, ptr);
        }
        var rd = new SharedMemoryAccessor(m_writeHandleLock, ptr+4, size, m_slave.GetLockStatusPointer());
        // The counter is captured here, so the order of reservation, not the order of completion,
        // decides read order.
        int counter = m_counter;
        var eFD = new NotifyEnd(EndWrite(timeOutMs, counter, blockIndex));
        var wr = new MessageLease(rd, eFD);
        m_counter++;
        return wr;
    }

    /// <summary>
    /// Runs when the lease's references end. After Dispose it returns without writing anything.
    /// </summary>
    private Action EndWrite(int timeOutMs, int counter, int blockIndex)
    {
        return () =>
        {
            lock (m_sync)
            {
                try
                {
                    ThrowIfDisposed();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                using (m_writeHandleLock.GetFrame(timeOutMs))
                {
                    byte[] newCounterBytes = new byte[4];
                    // Copies the captured counter's four bytes, in machine byte order, into the
                    // block head.
                    Buffer.BlockCopy(BitConverter.GetBytes(counter), 0, newCounterBytes, 0, 4);
                    IntPtr pCounter = m_slave.GetHeadPointer(blockIndex);
                    MarshalUtil.WriteBytes(newCounterBytes, pCounter);
                    IntPtr pFlags = m_slave.GetStatusPointer(blockIndex);
                    MarshalUtil.WriteBytes(SharedMemoryBuffer2.BusyStatus, pFlags);
                }
            }
        };
    }

    /// <summary>
    /// Retries every 8 ms until a free block appears. Throws TimeoutException after timeOutMs, or
    /// OperationCanceledException on cancellation.
    /// </summary>
    private int TryBeginWrite(int timeOutMs, CancellationToken token)
    {
        DateTime dt = DateTime.UtcNow;
        while (true)
        {
            token.ThrowIfCancellationRequested();

            if ((DateTime.UtcNow - dt).TotalMilliseconds > timeOutMs)
            {
                throw new TimeoutException("SharedMemoryWriter->Write");
            }

            lock (m_sync)
            {
                using (m_writeHandleLock.GetFrame(timeOutMs))
                {
                    m_slave.ValidateLockStatus();

                    int outIndex = GetFreeBlockIndex();

                    if (outIndex != -1)
                    {
                        return outIndex;
                    }
                }
            }
            Thread.Sleep(8);
        }
    }

    private int GetFreeBlockIndex()
    {
        int outIndex = -1;
        for (int i = 0; i < m_slave.Capacity; i++)
        {
            if (MarshalUtil.ReadByte(m_slave.GetStatusPointer(i)) == SharedMemoryBuffer2.FreeStatus[0])
            {
                outIndex = i;
                break;
            }
        }
        return outIndex;
    }

    private void ThrowIfDisposed()
    {
        if (m_disposed)
        {
            throw new ObjectDisposedException("SharedMemoryWriter");
        }
    }

    /// <summary>
    /// Marks the writer disposed and releases the buffer and lock under the monitor, so it first
    /// waits for any Write or end action already inside.
    /// </summary>
    public void Dispose()
    {
        lock (m_sync)
        {
            m_disposed = true;
            m_slave.Dispose();
            m_writeHandleLock.Dispose();
        }
    }

    volatile bool m_disposed;

    readonly QuabeTec.DecodingServer.IFrameSource m_writeHandleLock;
    readonly SharedMemoryBuffer2 m_slave;
    readonly object m_sync = new object();
    /// <summary>
    /// Starts at 1 and grows by one with each Write or Reserve.
    /// </summary>
    int m_counter = 1;
}
