using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Xunit;

namespace Backend.Tests
{
    // The RTSP server's connection handling (RtspSessionHandler2 over the accepted socket, as RtspRequestWorker runs
    // it): the first command decides the channel (plain, or an HTTP tunnel whose GET and POST connections share a
    // session cookie), each command is answered on it, and a command out of CSeq order ends the connection.
    [Collection("Environment.ExitCode")]
    public class RtspServerTests
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly Backend = typeof(BytesMemoryManagerFactory).Assembly;

        static object Create(string type, params object[] args)
        {
            return Activator.CreateInstance(Backend.GetType(type, true), Any, null, args, null);
        }

        static string Exchange(NetworkStream stream, string request)
        {
            var bytes = Encoding.UTF8.GetBytes(request);
            stream.Write(bytes, 0, bytes.Length);
            var buffer = new byte[4096];
            var read = stream.Read(buffer, 0, buffer.Length);
            return Encoding.UTF8.GetString(buffer, 0, read);
        }

        [Fact]
        public void OptionsIsAnsweredAndACommandOutOfCSeqOrderEndsTheSession()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var connection = new Connection(listener, Create("HttpSessionManager", 5000)))
                {
                    // The responses end their lines with the platform's line break (CRLF on the server's Windows).
                    var nl = Environment.NewLine;
                    Assert.StartsWith("RTSP/1.0 200 OK" + nl + "CSeq: 2" + nl + "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN",
                        Exchange(connection.Stream, "OPTIONS rtsp://127.0.0.1:554/rtsp?channelnum=0 RTSP/1.0\r\nCSeq: 2\r\n\r\n"));
                    Assert.StartsWith("RTSP/1.0 200 OK" + nl + "CSeq: 3" + nl,
                        Exchange(connection.Stream, "OPTIONS rtsp://127.0.0.1:554/rtsp?channelnum=0 RTSP/1.0\r\nCSeq: 3\r\n\r\n"));

                    var bytes = Encoding.UTF8.GetBytes("OPTIONS rtsp://127.0.0.1:554/rtsp?channelnum=0 RTSP/1.0\r\nCSeq: 7\r\n\r\n");
                    connection.Stream.Write(bytes, 0, bytes.Length);
                    Assert.True(connection.Process.Join(5000));
                    Assert.Contains("Incorrect CSeq", connection.Failure.Message);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        // One connection as the server takes it: the accepted socket of a client, and the handler run on it.
        sealed class Connection : IDisposable
        {
            public TcpClient Client;
            TcpClient accepted;
            public NetworkStream Stream;
            public IDisposable Handler;
            public Exception Failure;
            public Thread Process;

            public Connection(TcpListener listener, object payloads)
            {
                Client = new TcpClient();
                Client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                accepted = listener.AcceptTcpClient();
                accepted.ReceiveTimeout = 5000;
                Client.ReceiveTimeout = 5000;
                Stream = Client.GetStream();
                // The tunnel and OPTIONS never open a source, so the session's reader is not built up.
                var reader = FormatterServices.GetUninitializedObject(Backend.GetType("MediaSourcesProvider", true));
                Handler = (IDisposable)Create("RtspSessionHandler2", Create("TcpNetClient", accepted, 51200), reader, payloads,
                    BytesMemoryManagerFactory.Create(16777216L, 524288), 5000);
                var handler = Handler;
                // Its own thread, as RtspRequestWorker runs it.
                Process = new Thread(() =>
                {
                    try { handler.GetType().GetMethod("Process").Invoke(handler, null); }
                    catch (TargetInvocationException e) { Failure = e.InnerException; }
                }) { IsBackground = true };
                Process.Start();
            }

            public void Dispose()
            {
                // As the server ends a connection (NetClient.Reset), before the client lets go of its port.
                Handler.Dispose();
                accepted.Close();
                Client.LingerState = new LingerOption(true, 0);
                Client.Close();
            }
        }

        [Fact]
        public void HttpTunnelCarriesThePostedCommandAndItsAnswerOnTheGetConnection()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var payloads = Create("HttpSessionManager", 5000);
            try
            {
                using (var get = new Connection(listener, payloads))
                using (var post = new Connection(listener, payloads))
                using (var again = new Connection(listener, payloads))
                {
                    const string getRequest = "GET /rtsp?channelnum=0 HTTP/1.0\r\nx-sessioncookie: 4711\r\nAccept: application/x-rtsp-tunnelled\r\n\r\n";
                    Assert.Equal("HTTP/1.0 200 OK\r\nContent-Type: application/x-rtsp-tunnelled\r\n\r\n", Exchange(get.Stream, getRequest));

                    var command = Convert.ToBase64String(Encoding.UTF8.GetBytes("OPTIONS rtsp://127.0.0.1:554/rtsp?channelnum=0 RTSP/1.0\r\nCSeq: 1\r\n\r\n"));
                    var bytes = Encoding.UTF8.GetBytes("POST /rtsp?channelnum=0 HTTP/1.0\r\nx-sessioncookie: 4711\r\nContent-Type: application/x-rtsp-tunnelled\r\n\r\n" + command);
                    post.Stream.Write(bytes, 0, bytes.Length);
                    var buffer = new byte[4096];
                    var answer = Encoding.UTF8.GetString(buffer, 0, get.Stream.Read(buffer, 0, buffer.Length));
                    Assert.StartsWith("RTSP/1.0 200 OK" + Environment.NewLine + "CSeq: 1" + Environment.NewLine, answer);

                    // A second GET may not take a session cookie already open.
                    bytes = Encoding.UTF8.GetBytes(getRequest);
                    again.Stream.Write(bytes, 0, bytes.Length);
                    Assert.True(again.Process.Join(5000));
                    Assert.Contains("dublicate xsessioncookie (4711)", again.Failure.Message);
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
