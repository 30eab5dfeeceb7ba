using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Backend.Tests
{
    // The RTSP server's connection handling (RtspSessionHandler2 over the accepted socket, as RtspRequestWorker runs
    // it): the first command decides the channel, each command is answered on it, and a command out of CSeq order
    // ends the connection.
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
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    var accepted = listener.AcceptTcpClient();
                    accepted.ReceiveTimeout = 5000;
                    client.ReceiveTimeout = 5000;

                    // OPTIONS never opens a source, so the session's reader is not built up.
                    var reader = FormatterServices.GetUninitializedObject(Backend.GetType("MediaSourcesProvider", true));
                    var handler = (IDisposable)Create("RtspSessionHandler2", Create("TcpNetClient", accepted, 51200), reader,
                        Create("HttpSessionManager", 5000), BytesMemoryManagerFactory.Create(16777216L, 524288), 5000);
                    var process = Task.Run(() =>
                    {
                        try { handler.GetType().GetMethod("Process").Invoke(handler, null); }
                        catch (TargetInvocationException e) { return e.InnerException; }
                        return null;
                    });

                    var stream = client.GetStream();
                    var options = Exchange(stream, "OPTIONS rtsp://127.0.0.1:554/rtsp?channelnum=0 RTSP/1.0\r\nCSeq: 2\r\n\r\n");
                    // The responses end their lines with the platform's line break (CRLF on the server's Windows).
                    var nl = Environment.NewLine;
                    Assert.StartsWith("RTSP/1.0 200 OK" + nl + "CSeq: 2" + nl + "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN", options);

                    Assert.StartsWith("RTSP/1.0 200 OK" + nl + "CSeq: 3" + nl,
                        Exchange(stream, "OPTIONS rtsp://127.0.0.1:554/rtsp?channelnum=0 RTSP/1.0\r\nCSeq: 3\r\n\r\n"));

                    var bytes = Encoding.UTF8.GetBytes("OPTIONS rtsp://127.0.0.1:554/rtsp?channelnum=0 RTSP/1.0\r\nCSeq: 7\r\n\r\n");
                    stream.Write(bytes, 0, bytes.Length);
                    Assert.True(process.Wait(5000));
                    Assert.Contains("Incorrect CSeq", process.Result.Message);
                    handler.Dispose();
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
