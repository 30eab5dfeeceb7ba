using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Basic.Exceptions;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part dev24s (session 19): the Axis helper AxisStreamingSource (in on the joined AudioCodec =
    // CodecBase) reads the camera's audio codec from /axis-cgi/param.cgi of a stand-in camera on 127.0.0.1.
    public class Dev24sTests
    {
        // A camera answering each request once with `body` (Content-Length set), recording the request lines.
        private static TcpListener Camera(List<string> requests, string body)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    break;
                                head.Append((char)b);
                            }
                            lock (requests) requests.Add(head.ToString().Split('\r')[0]);
                            var content = Encoding.ASCII.GetBytes(body);
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                            stream.Write(content, 0, content.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static object CreateAudioCodec(string parameters, List<string> requests)
        {
            var camera = Camera(requests, parameters);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "root", "pass", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var type = typeof(CodecBase).Assembly.GetType("AxisStreamingSource", true);
                var source = Activator.CreateInstance(type, conParams, null);
                try
                {
                    return type.GetMethod("CreateAudioCodec").Invoke(source, null);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The camera's parameter list names G.726 at 32 kbit/s: the codec handed to the sound assembler is a G726Codec of that rate.
        [Fact]
        public void AxisStreamingSourceReadsTheAudioCodecFromTheCamerasParameters()
        {
            var requests = new List<string>();
            var codec = CreateAudioCodec("root.Audio.A0.AudioEncoding=g726\r\nroot.Audio.A0.BitRate=32000\r\nroot.Audio.A0.SampleRate=8000\r\n", requests);
            var g726 = Assert.IsType<G726Codec>(codec);
            Assert.Equal(32000, g726.Bitrate);
            lock (requests) Assert.Equal("GET /axis-cgi/param.cgi?action=list HTTP/1.1", requests[0]);
        }

        // A parameter list without the audio encoder's rate is refused as unparsable.
        [Fact]
        public void AxisStreamingSourceRefusesAParameterListWithoutTheAudioRates()
        {
            Assert.Throws<ParsingException>(() => CreateAudioCodec("root.Audio.A0.AudioEncoding=g711\r\n", new List<string>()));
        }
    }
}
