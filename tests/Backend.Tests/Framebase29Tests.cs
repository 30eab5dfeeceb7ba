using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // 006 stream providers on missing frame-provider bases, part framebase29 (issues 29-31, session 29): the files brought
    // in, each through the base the program joins it to, against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Framebase29Tests
    {
        // A camera's HTTP page on loopback that answers one request with the JSON body given.
        private static TcpListener HttpPage(string body, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var request = new byte[4096];
                        int read = stream.Read(request, 0, request.Length);
                        lock (requests) requests.Add(Encoding.ASCII.GetString(request, 0, read));
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/json\r\nContent-Length: " +
                            body.Length + "\r\n\r\n" + body);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // AsyncStreamIdsRequest.cs (MetadataProviderBase = the capability providers' base NetworkDeviceBase): the
        // capabilities asked asynchronously are the stream ids of the camera's LAPI encoder list.
        [Fact]
        public void AsyncStreamIdsRequestGivesTheStreamIdsOfTheCamerasEncoderList()
        {
            var requests = new List<string>();
            var camera = HttpPage("{\"Response\":{\"Data\":{\"VideoEncoderCfg\":[{\"StreamID\":0,\"VideoStreamCfg\":{\"EncodeFmt\":6}},{\"StreamID\":5,\"VideoStreamCfg\":{\"EncodeFmt\":3}}]}}}", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                NetworkDeviceBase provider = new AsyncStreamIdsRequest(conParams);
                IAsyncResult pending = provider.BeginGetCapabilities(null, null);
                Assert.True(pending.AsyncWaitHandle.WaitOne(10000), "no answer");
                DeviceCapabilities capabilities = provider.EndGetCapabilities(pending);
                Assert.Equal("0,5", string.Join(",", capabilities.StreamNames));
                lock (requests) Assert.StartsWith("GET /LAPI/V1.0/Channel/0/Media/VideoEncode ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
