using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.IpDevices.Discovery;
using Xunit;

namespace Backend.Tests
{
    // Devices (issues 24, 29-31), part dev15 (session 12): the UDP device finders of 006_MideDor/src on 003's
    // UdpDeviceFinderBase, each against a stand-in camera on 127.0.0.1 (the finders' own ports, fixed by their code).
    [Collection("LogFacade.LogManager")]
    public class Dev15Tests
    {
        private static FinderBase Finder(string name) =>
            (FinderBase)Activator.CreateInstance(typeof(UdpDeviceFinderBase).Assembly.GetType(name, true), true);

        private static List<DeviceInformation> Search(FinderBase finder, Action whileSearching)
        {
            var found = new List<DeviceInformation>();
            finder.DeviceFound += (sender, e) => { lock (found) found.Add(e.DeviceInformation); };
            finder.StartSearch();
            try
            {
                whileSearching();
                Assert.True(SpinWait.SpinUntil(() => { lock (found) return found.Count > 0; }, 10000));
            }
            finally
            {
                finder.StopSearch();
            }
            return found;
        }

        // ACTi finder: broadcasts its probe to UDP 6005 and listens there; a camera answering with its 184-byte
        // record naming "ACTi" is found as an ONVIF device at the answer's address.
        [Fact]
        public void ActiFinderFindsACameraAnsweringItsBroadcastProbe()
        {
            var probes = new List<string>();
            using (var camera = new UdpClient())
            {
                camera.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                camera.ExclusiveAddressUse = false;
                // Bound to the broadcast address: it hears the probe, while the answer sent to 127.0.0.1:6005 reaches only the finder.
                camera.Client.Bind(new IPEndPoint(IPAddress.Broadcast, 6005));
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            byte[] probe = camera.Receive(ref from);
                            lock (probes) probes.Add(Encoding.ASCII.GetString(probe));
                            byte[] answer = new byte[200];
                            Encoding.ASCII.GetBytes("ACTi KCM-5311").CopyTo(answer, 40);
                            camera.Send(answer, answer.Length, new IPEndPoint(IPAddress.Loopback, 6005));
                        }
                    }
                    catch (Exception) { } // the test closed the camera
                }) { IsBackground = true }.Start();

                var found = Search(Finder("AcTiDeviceFinder"), () => { });
                lock (probes) Assert.Equal("80503736", probes[0]);
                Assert.Equal("ACTi", found[0].BrandName);
                Assert.Equal("127.0.0.1", found[0].IpAddress);
                Assert.True(found[0].SupportsOnvif);
                Assert.Equal("ACTi_DeviceFinder", found[0].FinderName);
            }
        }

        // GNS B-series finder (UdpDeviceDiscovery): sends nothing, listens on UDP 30003 for the cameras' announcements;
        // an announcement of another series is dropped, a B-series one is found with its model.
        [Fact]
        public void GnsFinderFindsOnlyBSeriesAnnouncements()
        {
            using (var camera = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var target = new IPEndPoint(IPAddress.Loopback, 30003);
                var found = Search(Finder("GnsBSeriesDeviceFinder"), () =>
                {
                    var stop = DateTime.UtcNow.AddSeconds(10);
                    new Thread(() =>
                    {
                        try
                        {
                            while (DateTime.UtcNow < stop)
                            {
                                foreach (var text in new[] { "model=GNS-C12", "model=GNS - B12 fw 1.0" })
                                {
                                    byte[] b = Encoding.ASCII.GetBytes(text);
                                    camera.Send(b, b.Length, target);
                                }
                                Thread.Sleep(200);
                            }
                        }
                        catch (Exception) { } // the test closed the camera
                    }) { IsBackground = true }.Start();
                });
                lock (found)
                    foreach (var device in found)
                    {
                        Assert.Equal("GNS", device.BrandName);
                        Assert.Equal("GNS - B12", device.ModelName);
                        Assert.Equal("127.0.0.1", device.IpAddress);
                    }
            }
        }

        // Beward BD-series finder: broadcasts its probe to UDP 6666 and reads the answers on 6667; an answer (ASCII, each
        // byte XOR 0xFF, then Base64) is decoded and kept whole under DiscoveryResponseKey for the plug-in's reading.
        [Fact]
        public void BewardFinderDecodesTheCamerasAnswer()
        {
            const string record = "u4aRnryQk5CN08/Configuration/CamerasParameters/_8085_8088_0_10/P08DAwMD/MAC=002107FA081B/IP=127.0.0.1/Port=80/PortRTSP=554";
            var probes = new List<string>();
            using (var camera = new UdpClient())
            {
                camera.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                camera.Client.Bind(new IPEndPoint(IPAddress.Any, 6666));
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            byte[] probe = camera.Receive(ref from);
                            lock (probes) probes.Add(Encoding.ASCII.GetString(probe));
                            byte[] plain = Encoding.ASCII.GetBytes(record);
                            for (int i = 0; i < plain.Length; i++)
                                plain[i] ^= 0xFF;
                            byte[] answer = Encoding.ASCII.GetBytes(Convert.ToBase64String(plain));
                            camera.Send(answer, answer.Length, new IPEndPoint(IPAddress.Loopback, 6667));
                        }
                    }
                    catch (Exception) { } // the test closed the camera
                }) { IsBackground = true }.Start();

                var found = Search(Finder("BewardDeviceFinder"), () => { });
                lock (probes) Assert.Equal("u4aRnryQk5CN08/P08DAwMD/", probes[0]);
                Assert.Equal("127.0.0.1", found[0].IpAddress);
                Assert.Equal(record, found[0].AdditionalParameters["BewardDiscoveryResponseKey"]);
            }
        }

        // LTV M-series finder: joins the 239.255.255.250 group on UDP 37020 and broadcasts an XML probe there; its own
        // probe, looped back, is no device; a camera's answer is found with the model its DeviceDescription names.
        [Fact]
        public void LtvFinderFindsTheModelACameraDescribes()
        {
            var probes = new List<string>();
            using (var camera = new UdpClient())
            {
                camera.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                camera.ExclusiveAddressUse = false;
                camera.Client.Bind(new IPEndPoint(IPAddress.Broadcast, 37020));
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            string probe = Encoding.ASCII.GetString(camera.Receive(ref from));
                            lock (probes) probes.Add(probe);
                            byte[] answer = Encoding.ASCII.GetBytes(
                                "<?xml version=\"1.0\"?><ProbeMatch><DeviceDescription>LTV-CNM-620</DeviceDescription></ProbeMatch>");
                            camera.Send(answer, answer.Length, new IPEndPoint(IPAddress.Loopback, 37020));
                        }
                    }
                    catch (Exception) { } // the test closed the camera
                }) { IsBackground = true }.Start();

                var found = Search(Finder("LtvDeviceFinder"), () => { });
                lock (probes) Assert.Contains("<Types>inquiry</Types></Probe>", probes[0]);
                lock (found)
                    foreach (var device in found)
                    {
                        Assert.Equal("LTV", device.BrandName);
                        Assert.Equal("LTV-CNM-620", device.ModelName);
                        Assert.Equal("127.0.0.1", device.IpAddress);
                        Assert.True(device.SupportsOnvif);
                    }
            }
        }

        // TantosEventSubscription (TantosMdSubscriber.cs): subscribes to the camera's events by an XML POST to /tdkcgi and
        // polls with its session id; when the camera has forgotten the session it subscribes again and the poll gives "",
        // the next poll (with the new id) gives the camera's message list.
        [Fact]
        public void TantosSubscriptionRenewsAForgottenSession()
        {
            var bodies = new List<string>();
            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            new Thread(() =>
            {
                try
                {
                    int sessions = 0;
                    while (true)
                    {
                        using (var c = camera.AcceptTcpClient())
                        using (var st = c.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = st.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)st.ReadByte());
                            string text = body.ToString();
                            lock (bodies) bodies.Add(head.ToString().Split(' ')[0] + " " + head.ToString().Split(' ')[1] + " " + text);
                            string page = "<envelope><body><error>0</error></body></envelope>";
                            if (text.Contains("get.event.subscribe"))
                                page = "<envelope><body><content><id>" + (++sessions) + "</id></content></body></envelope>";
                            else if (text.Contains("<id>1</id>"))
                                page = "<envelope><body><content><messagelist><error>subscribe id is not exist</error></messagelist></content></body></envelope>";
                            else if (text.Contains("<id>2</id>"))
                                page = "<envelope><body><error>0</error><content><messagelist><message>motion</message></messagelist></content></body></envelope>";
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
                            st.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the camera
            }) { IsBackground = true }.Start();
            try
            {
                var parameters = new Gardalor.RealTimeFrameProviding.ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, true, false,
                    new Dictionary<int, Gardalor.RealTimeFrameProviding.ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var type = typeof(UdpDeviceFinderBase).Assembly.GetType("TantosEventSubscription", true);
                object subscription = Activator.CreateInstance(type, new CgiWebClient(true), parameters);
                type.GetMethod("Subscribe").Invoke(subscription, null);
                var poll = type.GetMethod("GetEventMessage");
                Assert.Equal("", poll.Invoke(subscription, null));
                Assert.Contains("<message>motion</message>", (string)poll.Invoke(subscription, null));
                lock (bodies)
                {
                    Assert.Equal(4, bodies.Count);
                    Assert.StartsWith("POST /tdkcgi ", bodies[0]);
                    Assert.Contains("<username>admin</username><password>secret</password>", bodies[0]);
                    Assert.Contains("<command>get.event.message</command><content><id>1</id>", bodies[1]);
                    Assert.Contains("get.event.subscribe", bodies[2]);
                    Assert.Contains("<id>2</id>", bodies[3]);
                }
            }
            finally { camera.Stop(); }
        }

        // KENO KN-PVN1BR finder (on 003's BroadcastDiscoveryFinder): listens on UDP 10000; an answer declaring its device
        // type gives the camera with the HTTP and RTSP ports it names.
        [Fact]
        public void KenoFinderReadsThePortsTheCameraAnnounces()
        {
            using (var camera = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var target = new IPEndPoint(IPAddress.Loopback, 10000);
                var found = Search(Finder("KenoDeviceFinder"), () =>
                {
                    var stop = DateTime.UtcNow.AddSeconds(10);
                    new Thread(() =>
                    {
                        try
                        {
                            while (DateTime.UtcNow < stop)
                            {
                                byte[] b = Encoding.UTF8.GetBytes("<MESSAGE><DeviceType>IPC-289-1CH</DeviceType>\n<HttpPort>8080</HttpPort><RtspPort>8554</RtspPort></MESSAGE>");
                                camera.Send(b, b.Length, target);
                                Thread.Sleep(200);
                            }
                        }
                        catch (Exception) { } // the test closed the camera
                    }) { IsBackground = true }.Start();
                });
                var device = found[0];
                Assert.Equal("KENO", device.BrandName);
                Assert.Equal("127.0.0.1", device.IpAddress);
                Assert.Equal(8080, device.Ports["WebPort"].Value);
                Assert.Equal(8554, device.Ports[""].Value);
                Assert.Equal(554, device.Ports[""].DefaultValue);
            }
        }
    }
}
