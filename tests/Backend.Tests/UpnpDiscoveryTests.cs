using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UPNPLib;
using Xunit;

namespace Backend.Tests
{
    [Collection("Timing")]
    public class UpnpDiscoveryTests
    {
        private static string Description(string friendlyName)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path,
                "<root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device>" +
                "<deviceType>urn:schemas-upnp-org:device:NetworkCamera:1</deviceType>" +
                "<friendlyName>" + friendlyName + "</friendlyName><manufacturer>Acme</manufacturer>" +
                "<modelDescription>IP camera</modelDescription><modelName>C1</modelName>" +
                "<UDN>uuid:" + friendlyName + "</UDN></device></root>");
            return new Uri(path).AbsoluteUri;
        }

        [Fact]
        public void FoundRootDevicesReachTheHandlerButGalsaVelIsDropped()
        {
            string dropped = Description("GalsaVel"), camera = Description("Camera");
            IPEndPoint old = UPnPDeviceFinder.SearchEndPoint;
            using (UdpClient responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                UPnPDeviceFinder.SearchEndPoint = (IPEndPoint)responder.Client.LocalEndPoint;
                List<UpnpDeviceInfo> found = new List<UpnpDeviceInfo>();
                ManualResetEvent added = new ManualResetEvent(false);
                UpnpDiscovery discovery = new UpnpDiscovery();
                discovery.DeviceAdded = e => { found.Add((UpnpDeviceInfo)e); added.Set(); };
                try
                {
                    discovery.StartSearch();
                    IPEndPoint searcher = null;
                    string search = Encoding.ASCII.GetString(responder.Receive(ref searcher));
                    Assert.Contains("ST: upnp:rootdevice", search);
                    foreach (string location in new[] { dropped, camera })
                    {
                        byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nST: upnp:rootdevice\r\nLocation: " + location + "\r\n\r\n");
                        responder.Send(answer, answer.Length, searcher);
                    }
                    Assert.True(added.WaitOne(5000));
                }
                finally
                {
                    discovery.StopSearch();
                    UPnPDeviceFinder.SearchEndPoint = old;
                }
                UpnpDeviceInfo device = Assert.Single(found);
                Assert.Equal("Camera", device.FriendlyName);
                Assert.Equal(camera, device.DocumentUrl);
                Assert.Equal("IP camera", device.Description);
                Assert.Equal("urn:schemas-upnp-org:device:NetworkCamera:1", device.Type);
                Assert.Equal("uuid:Camera", device.UniqueDeviceName);
            }
        }
    }
}
