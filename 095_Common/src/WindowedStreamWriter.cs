/*
 * Writes data to a stream asynchronously and limits how many BeginWrite calls can be outstanding
 * at once. Each write adds a PendingWrite to _chunkList and increments _windowOpened under the
 * list's lock. The completion callback removes the entry, releases one consumer on its shared
 * buffer if there is one, decrements the count and sets the event. Write returns only after the
 * event is set or the timeout passes, so callers block once the window is full. A false result
 * means an earlier error occurred or the wait timed out. Flush waits for pending writes to drain
 * before clearing the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.Util;


    internal class WindowedStreamWriter : WriterBase, IStreamWriter
    {
        private static readonly IMcLogger Log = AppLog.GetLogger("WindowedStreamWriter");
        
        private readonly Stream _stream;
        
        /// <summary>
        /// Set by any failed write or completion and never cleared, so every later Write returns
        /// false.
        /// </summary>
        private volatile bool _error;
    
        private readonly int _windowSize;

        private readonly int _windowTimeoutMs = 15000;
        
        /// <summary>
        /// Counts writes started but not yet completed, and is changed only under the _chunkList
        /// lock.
        /// </summary>
        private volatile int _windowOpened;
        
        /// <summary>
        /// Starts signalled. It is reset when the count reaches the window size and set again by
        /// every completion.
        /// </summary>
        private readonly ManualResetEvent _mreWindowOpened = new ManualResetEvent(true);

        private readonly List<PendingWrite> _chunkList = new List<PendingWrite>();
        
        private class PendingWrite
        {
            public Guid Id { get; private set; }
            
            public SharedBuffer Buffer { get; private set; }
            
            public PendingWrite(Guid id)
                :this(id, null)
            {
            }

            public PendingWrite(Guid id, SharedBuffer buffer)
            {
                Id = id;
                Buffer = buffer;
            }
        } 

        /// <summary>
        /// x is the window size and aa the timeout in milliseconds; an aa of zero or less keeps the
        /// 15000 ms default.
        /// </summary>
        public WindowedStreamWriter(Stream s, int x = 5, int aa = 0)
        {
            _stream = s;
            _windowSize = x;

            if (aa > 0)
            {
                _windowTimeoutMs = aa;
            }
        }
        
        /// <summary>
        /// The entry is removed and its buffer released before EndWrite, so an EndWrite failure
        /// still frees the slot and the buffer.
        /// </summary>
        private void WriteComplete(IAsyncResult s)
        {
            try
            {
                lock (_chunkList)
                {
                    PendingWrite chunk = (PendingWrite) s.AsyncState;
                    
                    if (chunk.Buffer != null)
                    {
                        chunk.Buffer.DelConsumers(1);
                    }
                    
                    _chunkList.Remove(chunk);
                }

                try
                {
                    _stream.EndWrite(s);
                }
                catch (global::System.Net.HttpListenerException)
                {
                    _error = true;
                }
                catch (NullReferenceException)
                {
                    _error = true;
                }
                catch (IOException)
                {
                    _error = true;
                }
                catch (Exception ex)
                {
                    _error = true;
                    ErrorReporter.Warn(this, ex, "WriteComplete Ошибка при передаче кадров. Возможно произошел обрыв соединения.");
                }

                if (s.AsyncState != null)
                {
                    lock (_chunkList)
                    {
                        _windowOpened--;
                        _mreWindowOpened.Set();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.Warn(this, ex, "WriteComplete Ошибка при передаче кадров. Возможно произошел обрыв соединения.");
            }
        }

        /// <summary>
        /// The shared buffer loses one consumer when this write completes or fails to start.
        /// </summary>
        public override bool Write(ReusableArray<byte> chunk)
        {
            var chunkInfo = new PendingWrite(Guid.NewGuid(), chunk);

            var invertDataOrder = false;
            
            return Write(chunk.Data, chunk.Offset, chunk.Length, invertDataOrder, chunkInfo);
        }

        public override bool Write(byte[] data, int offset, int length, bool invertDataOrder = false)
        {
            var chunkInfo = new PendingWrite(Guid.NewGuid());

            return Write(data, offset, length, invertDataOrder, chunkInfo);
        }
        
        /// <summary>
        /// Example: with a window of 5, the fifth outstanding write resets the event. That Write
        /// call then blocks until some completion sets the event, or returns false when the timeout
        /// expires.
        /// </summary>
        private bool Write(byte[] data, int offset, int length, bool invertDataOrder, PendingWrite chunkInfo)
        {
            try
            {
                lock (_chunkList)
                {
                    _windowOpened++;

                    if (_windowOpened >= _windowSize)
                    {
                        _mreWindowOpened.Reset();
                    }
                    
                    _chunkList.Add(chunkInfo);

                    base.SetAvailableResources(length);

                    // When the flag is set, the slice is copied into a new array starting at index
                    // 0, and that copy is written.
                    if (invertDataOrder)
                    {
                        var dataBytesInversed = new byte[length];
                        System.Buffer.BlockCopy(data, offset, dataBytesInversed, 0, length);
                        _stream.BeginWrite(dataBytesInversed, 0, length, WriteComplete, chunkInfo);
                    } else {
                        _stream.BeginWrite(data, offset, length, WriteComplete, chunkInfo);
                    }
                }
            }
            catch (global::System.Net.HttpListenerException)
            {
                // These handlers undo the count and list entry made above and release the chunk's
                // buffer, because BeginWrite never started and no completion will follow.
                lock (_chunkList)
                {
                    _error = true;
                    _chunkList.Remove(chunkInfo);
                    _windowOpened--;
                    if (chunkInfo.Buffer != null)
                    {
                        chunkInfo.Buffer.DelConsumers(1);
                    }
                }
            }
            catch (NullReferenceException)
            {
                lock (_chunkList)
                {
                    _error = true;
                    _chunkList.Remove(chunkInfo);
                    _windowOpened--;
                    if (chunkInfo.Buffer != null)
                    {
                        chunkInfo.Buffer.DelConsumers(1);
                    }
                }
            }
            catch (Exception ex)
            {
                lock (_chunkList)
                {
                    _error = true;
                    _chunkList.Remove(chunkInfo);
                    _windowOpened--;
                    if (chunkInfo.Buffer != null)
                    {
                        chunkInfo.Buffer.DelConsumers(1);
                    }
                }

                ErrorReporter.Warn(this, ex, "Write Ошибка при передаче кадров. Возможно произошел обрыв соединения.");
            }

            // Returns false right away after an error; otherwise waits for the window to open.
            return (!_error && _mreWindowOpened.WaitOne(_windowTimeoutMs));
        }
        
        /// <summary>
        /// Polls every 10 ms until no writes are pending, msec has elapsed, or 12000 polls have
        /// passed (about 120 s). The list is then cleared either way.
        /// </summary>
        private void Flush(double msec)
        {
            var timeToWait = DateTime.UtcNow.AddMilliseconds(msec);
            
            int count;
            int now = 0;
            while (true)
            {
                lock (_chunkList)
                {                    
                    count = _chunkList.Count;
                }

                if (count <= 0) break;
                
                ThreadUtils.SleepSmart(10);
                now++;
                if (DateTime.UtcNow >= timeToWait) break;
                if (now >= 12000) break;
            }
            
            lock (_chunkList)
            {
                _chunkList.Clear();
            }
        }

        /// <summary>
        /// The window timeout serves as the maximum wait, 15000 ms by default.
        /// </summary>
        public override void Flush()
        {
            Flush(_windowTimeoutMs);
        }

        public IMcLogger Logger
        {
            get { return Log; }
        }

        public string GetFormattedLogStr(string info)
        {
            return info;
        }
    }
