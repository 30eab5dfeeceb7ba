using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Gardalor.ClientServer;
using Gardalor.IpDevices.Commands;
using Gardalor.IpDevices.Commands.PTZ.Position;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// Payloads of channel events as they reach a client: the info channel's executor (CommandRequestExecutor)
    /// reads the server's streamed answer, one BinarySerializer object after another, through the safe binder.
    /// </summary>
    public class Serial31Tests
    {
        /// <summary>
        /// A stand-in server on 127.0.0.1: takes one POST (answering an Expect: 100-continue) and answers the
        /// bytes given, then closes.
        /// </summary>
        private static Task Serve(TcpListener listener, byte[] answer)
        {
            return Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    client.ReceiveTimeout = 10000;
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        int b = stream.ReadByte();
                        if (b < 0) return;
                        head.Append((char)b);
                    }
                    var headers = head.ToString().ToLowerInvariant();
                    if (headers.Contains("expect: 100-continue"))
                    {
                        var go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        stream.Write(go, 0, go.Length);
                    }
                    int at = headers.IndexOf("content-length:", StringComparison.Ordinal);
                    int length = at < 0 ? 0 : int.Parse(headers.Substring(at + 15, headers.IndexOf('\r', at) - at - 15).Trim());
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n <= 0) return;
                        read += n;
                    }
                    var status = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
                    stream.Write(status, 0, status.Length);
                    stream.Write(answer, 0, answer.Length);
                }
            });
        }

        [Fact]
        public void PtzAnswersReachTheInfoChannelClient()
        {
            var channelId = Guid.NewGuid();
            var capabilities = new PtzCapabilities { MoveToSupports = true, SupportedStepMoveDirections = PanTiltDirection.Left | PanTiltDirection.Up };
            var answer = new MemoryStream();
            // The server's side of the answer: each channel event is one BinarySerializer object.
            BinarySerializer.Serialize(answer, CoreEvent.CreateChannelEvent(channelId, new PtzCapabilitiesEvent(capabilities), null, EventCategories.None));
            BinarySerializer.Serialize(answer, CoreEvent.CreateChannelEvent(channelId,
                new CameraAbsolutePositionPtzEvent(new AbsoluteCameraPosition(90, -15, 4)), null, EventCategories.None));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var served = Serve(listener, answer.ToArray());
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                using (var executor = new CommandRequestExecutor(new InfoChannelRequest("http://127.0.0.1:" + port, null, true)))
                {
                    var first = (CoreEvent)executor.ReadPacket();
                    var caps = ((PtzCapabilitiesEvent)first.RawEvent).Capabilities;
                    Assert.Equal(channelId, first.ChannelId);
                    Assert.True(caps.MoveToSupports);
                    Assert.Equal(PanTiltDirection.Left | PanTiltDirection.Up, caps.SupportedStepMoveDirections);

                    var second = (CoreEvent)executor.ReadPacket();
                    var position = ((CameraAbsolutePositionPtzEvent)second.RawEvent).AbsoluteCameraPosition;
                    Assert.Equal(90, position.PanAbsolutePositionInDegrees);
                    Assert.Equal(-15, position.TiltAbsolutePositionInDegrees);
                    Assert.Equal(4, position.ZoomAbsoluteFactor);
                }
                Assert.True(served.Wait(10000), "the stand-in server did not end");
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
