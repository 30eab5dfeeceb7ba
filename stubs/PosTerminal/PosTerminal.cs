// Stand-in for a POS terminal's receipt printer port that 074's PosTerminalEventProcessor connects to: a TCP listener on
// 127.0.0.1 that sends what the terminal prints (receipt text with ESC/POS printer commands) to the connected reader.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PosTerminalStandIn
{
    public sealed class PosTerminal : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> _readers = new List<TcpClient>();
        private readonly Queue<byte[]> _printed = new Queue<byte[]>();

        public PosTerminal()
        {
            _listener.Start();
            _listener.BeginAcceptTcpClient(Accepted, null);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Prints: the bytes go to the connected reader, or to the first one that connects.</summary>
        public void Print(byte[] data)
        {
            lock (_readers)
            {
                _printed.Enqueue(data);
                Flush();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_readers)
            {
                _readers.ForEach(reader => reader.Close());
                _readers.Clear();
            }
        }

        private void Accepted(IAsyncResult result)
        {
            try
            {
                var reader = _listener.EndAcceptTcpClient(result);
                lock (_readers)
                {
                    _readers.Add(reader);
                    Flush();
                }
                _listener.BeginAcceptTcpClient(Accepted, null);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        private void Flush()
        {
            if (_readers.Count == 0)
                return;
            while (_printed.Count > 0)
            {
                var data = _printed.Dequeue();
                _readers[_readers.Count - 1].GetStream().Write(data, 0, data.Length);
            }
        }
    }
}
