/*
 * Listens on a named shared buffer for command packets and manages decoding sessions keyed by
 * GUID. Each packet holds an int32 command followed by a 16-byte session id. Add creates, stores
 * and runs a DominationSession, Remove disposes one, and Close ends listening and passes an
 * application shutdown to GardalorCommon.BeginInvokeIfRequired. Start launches the listener thread
 * once. Stop interrupts it and disposes every remaining session. _sessionsMap is shared between
 * the listener thread and Stop and is used only under its lock.
 */
namespace VelriLor.Session
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using System.Windows;

    using Decoders.Windows.Format.NMjpeg;
    using IxviRo.Common;

    internal class SessionManager : IDisposable
    {
        /// <summary>
        /// Formatted with "N" to name the command buffer, so senders must use the same pool id.
        /// </summary>
        private Guid _poolId;
        private ThreadWrapper _listenThread;
        private readonly Dictionary<Guid, SessionBase> _sessionsMap = new Dictionary<Guid, SessionBase>();
        private readonly IMcLogger _logger;

        /// <summary>
        /// Read as a raw int32 from each packet, so these values must match the sender; a value
        /// outside these three matches no case and is ignored.
        /// </summary>
        private enum BrirarelInvokeCommand
        {
            AddSession = 0,
            RemoveSession = 1,
            CloseProcess = 2
        }

        public SessionManager(Guid poolId)
        {
            _poolId = poolId;
            AlrLogMgr.CreateLogger("Sessions");
            _logger = AlrLogMgr.GetLogger("Sessions");
        }

        /// <summary>
        /// Layout: bytes 0 to 3 hold the command as a little-endian int32 (BinaryReader's order),
        /// and bytes 4 to 19 hold the session GUID. A packet shorter than 4 bytes makes ReadInt32
        /// throw. A packet shorter than 20 bytes hands the Guid constructor fewer than 16 bytes,
        /// and that throws.
        /// </summary>
        private static void GetCommand(byte[] packet, out BrirarelInvokeCommand command, out Guid sessionId)
        {
            var br = new BinaryReader(new MemoryStream(packet));
            command = (BrirarelInvokeCommand)br.ReadInt32();
            sessionId = new Guid(br.ReadBytes(16));
        }

        private void ListenFunc(ThreadArgs threadArgs)
        {
            SharedBuffer<byte[]> pipe = null;
            try
            {
                // The 1024 capacity only has to hold small 20-byte command packets.
                pipe = new SharedBuffer<byte[]>(string.Format("McInvokePool_{0}", _poolId.ToString("N")),
                        SharedBufferDirection.Reading, 1024);
                var terminated = false;
                // Ends when cancellation is requested or after a CloseProcess command sets
                // terminated.
                while (!threadArgs.CancellationToken.IsCancellationRequested && !terminated)
                {
                    try
                    {
                        // The callback runs on the listener thread while Stop may run on another,
                        // so _sessionsMap is only used while holding its lock.
                        pipe.ReadAndProcessBytes(-1, (commandBytes, readen) =>
                        {
                            BrirarelInvokeCommand command;
                            Guid sessionId;
                            GetCommand(commandBytes, out command, out sessionId);
                            switch (command)
                            {
                                case BrirarelInvokeCommand.AddSession:
                                    {
                                        var s = new DominationSession(sessionId);
                                        lock (_sessionsMap)
                                        {
                                            // Add throws on a duplicate id, so the new session is
                                            // neither stored nor run, and the error reaches the
                                            // loop's log handler.
                                            _sessionsMap.Add(sessionId, s);
                                        }
                                        _logger.LogInfo(string.Format("Запуск сессии {0}", sessionId));
                                        // Run is called outside the lock; if it throws, the
                                        // session stays in the map until a later Remove or Stop
                                        // disposes it.
                                        s.Run();
                                        break;
                                    }

                                case BrirarelInvokeCommand.RemoveSession:
                                    {
                                        SessionBase s;
                                        // The lock covers the whole if, so Dispose, which can wait
                                        // up to 15000 for the decoder thread, runs while holding
                                        // the lock; an unknown id is ignored.
                                        lock (_sessionsMap)
                                        if (_sessionsMap.TryGetValue(sessionId, out s))
                                        {
                                            _sessionsMap.Remove(sessionId);
                                            _logger.LogInfo(string.Format("Остановка сессии {0}", sessionId));
                                            s.Dispose();
                                        }
                                        break;
                                    }

                                case BrirarelInvokeCommand.CloseProcess:
                                    terminated = true;
                                    // The shutdown uses exit code 0; the error path below uses -1.
                                    GardalorCommon.BeginInvokeIfRequired(() => Application.Current.Shutdown(0));
                                    break;
                            }
                        });
                    }
                    catch (ThreadAbortException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        AlrLogMgr.LogException(e, "1657050C-D281-4707-B4DB-6443FA9E09E9");
                    }
                }
            }
            catch (WaitHandleCannotBeOpenedException e)
            {
                // Only the pipe creation sits outside the loop's own handler, so this path means
                // the pool buffer could not be opened; the application is then asked to shut down
                // with code -1.
                AlrLogMgr.LogException(e, "D534571F-B44E-45AA-A14A-B08BB5B16238");
                GardalorCommon.BeginInvokeIfRequired(() => Application.Current.Shutdown(-1));
            }
            catch (ThreadInterruptedException)
            {
                return;
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception e)
            {
                AlrLogMgr.LogException(e, "23FDC30F-DEF1-49EA-B8A8-7AC6926B77F2");
                return;
            }
            finally
            {
                // Runs on every exit path, so the command buffer is always released when listening
                // ends.
                if (pipe != null)
                    pipe.Dispose();
            }
        }

        /// <summary>
        /// Does nothing while a listener exists; Stop clears the field, so Start can launch a new
        /// listener afterwards.
        /// </summary>
        public void Start()
        {
            if (_listenThread != null)
                return;

            _listenThread = ThreadWrapper.Run(ListenFunc, "SessionManager", GardalorCommon.ThreadStackSize);
        }

        /// <summary>
        /// The listener is interrupted but not joined here. The lock then makes any Add or Remove
        /// still running wait until every session has been disposed.
        /// </summary>
        public void Stop()
        {
            if (_listenThread != null)
            {
                _listenThread.InterruptAndStop();
                _listenThread = null;
            }

            lock (_sessionsMap)
            {
                foreach (var item in _sessionsMap.Values)
                {
                    item.Dispose();
                }
                // Cleared after disposal so a later Remove finds nothing to dispose twice.
                _sessionsMap.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
            GC.SuppressFinalize(this);
        }
    }
}
