using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.MultiChanneling;
using Basic.Exceptions;
using Basic.Queues;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Device discovery: the discovery kits the device plug-ins register (DevType_RegInfo.GetDiscoveryKit) search the
    // network through their finders, each against a stand-in device on this machine (127.0.0.1 or the broadcast
    // addresses); the kits' verificators judge what was found by brand and model.
    [Collection("LogFacade.LogManager")]
    public class DeviceDiscoveryTests
    {
        private static List<DeviceInformation> Search(IDeviceFinder finder, Func<List<DeviceInformation>, bool> enough)
        {
            var found = new List<DeviceInformation>();
            EventHandler<DeviceFoundArgs> handler = (sender, e) => { lock (found) found.Add(e.DeviceInformation); };
            finder.DeviceFound += handler;
            finder.StartSearch();
            try
            {
                SpinWait.SpinUntil(() => { lock (found) return enough(found); }, 10000);
            }
            finally
            {
                finder.StopSearch();
                finder.DeviceFound -= handler;
            }
            lock (found) return found.ToList();
        }

        // The ICP DAS plug-in, loaded by the server's plug-in host, registers the ET/PET-7xxx type with a kit whose
        // finder broadcasts the vendor's probe: a module answering with its name is found, and only such a module.
        [Fact]
        public void IcpDasTypesKitFindsAnEtModuleAnsweringTheBroadcastProbe()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[new Guid("50CB6C82-F761-4377-B628-591A88CC41F5")];
            var kit = type.GetDiscoveryKit();
            Assert.Equal("Admin", kit.AuthInformation.UserName);
            var tool = Assert.Single(kit.Tools);

            // The modules listen for the probe on UDP 57188 and answer the port it came from.
            var probes = new List<string>();
            using (var module = new UdpClient(new IPEndPoint(IPAddress.Any, 57188)))
            {
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            var probe = Encoding.ASCII.GetString(module.Receive(ref from));
                            lock (probes) probes.Add(probe);
                            foreach (var answer in new[] { "ICPDAS,MAC=00:0d:e0:01:02:03", "ICPDAS,NAME=pet-7060,MAC=00:0d:e0:01:02:04" })
                                module.Send(Encoding.ASCII.GetBytes(answer), answer.Length, from);
                        }
                    }
                    catch (Exception) { } // the test closed the module
                }) { IsBackground = true }.Start();

                // The probe goes to every broadcast address of this machine, so the module may answer more than once.
                var found = Search(tool.Key, list => list.Count > 0);

                var local = NetworkInterface.GetAllNetworkInterfaces().SelectMany(i => i.GetIPProperties().UnicastAddresses)
                    .Select(a => a.Address.ToString()).ToList();
                Assert.NotEmpty(found);
                foreach (var device in found)
                {
                    Assert.Equal("ICP DAS", device.BrandName);
                    Assert.Equal("NAME=pet-7060", device.ModelName);
                    Assert.Contains(device.IpAddress, local);
                    Assert.Equal(VerificationType.Allowed, tool.Value.IdentifyDevice(device));
                }
                lock (probes) Assert.Equal("ICPDAS7188E,00\r", probes[0]);
            }
        }

        // A UPnP kit (RegexDiscoveryKit: the UPnP finder with a brand and model check) finds a device answering the SSDP
        // search and reads its description; its verificator allows the brand's models and denies its other devices.
        [Fact]
        public void UpnpKitFindsADeviceAnsweringTheSsdpSearchAndChecksItsBrand()
        {
            var ssdp = Intel.UPNP.UPnPDevice.SsdpEndPoint;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Intel.UPNP.UPnPDevice.SsdpEndPoint = new IPEndPoint(IPAddress.Loopback, port);
            var camera = Intel.UPNP.UPnPDevice.CreateRootDevice(1800, 1.0, "uuid:" + Guid.NewGuid());
            camera.FriendlyName = "Yard camera";
            camera.Manufacturer = "Mobotix AG";
            camera.ModelName = "M16";
            camera.ModelNumber = "16";
            camera.DeviceURN = "urn:schemas-upnp-org:device:Basic:1";
            try
            {
                camera.StartDevice();
                var kit = new RegexDiscoveryKit(new Regex("Mobotix", RegexOptions.IgnoreCase), new Regex(@"^M\d+$"));
                var tool = Assert.Single(kit.Tools);

                var device = Assert.Single(Search(tool.Key, list => list.Count > 0));

                Assert.Equal("Mobotix AG", device.BrandName);
                Assert.Equal("M16", device.ModelName);
                Assert.Equal("127.0.0.1", device.IpAddress);
                Assert.Equal("Yard camera", device.AdditionalParameters["FriendlyName"]);
                Assert.Equal(VerificationType.Allowed, tool.Value.IdentifyDevice(device));
                device.ModelName = "Doorbell";
                Assert.Equal(VerificationType.Denied, tool.Value.IdentifyDevice(device));
            }
            finally
            {
                camera.StopDevice();
                Intel.UPNP.UPnPDevice.SsdpEndPoint = ssdp;
            }
        }

        [Fact]
        public void RegexVerificatorJudgesFoundDevicesByBrandAndModel()
        {
            var verificator = new RegexVerificator(new Regex("Acme"), new Regex(@"IPC-\d+"));

            Assert.Equal(VerificationType.Allowed, verificator.IdentifyDevice(new DeviceInformation { BrandName = "Acme", ModelName = "IPC-200" }));
            // The brand matches but the model does not: the device belongs to the brand, not to this type.
            Assert.Equal(VerificationType.Denied, verificator.IdentifyDevice(new DeviceInformation { BrandName = "Acme", ModelName = "NVR-8" }));
            Assert.Equal(VerificationType.Skip, verificator.IdentifyDevice(new DeviceInformation { BrandName = "Other", ModelName = "Cam" }));
            var announced = new DeviceInformation { ModelName = "X" };
            announced.AdditionalParameters.Add("FriendlyName", "Acme IPC-7 dome");
            Assert.Equal(VerificationType.Allowed, verificator.IdentifyDevice(announced));

            // The more specific verificator (longer model pattern) comes first; a brand-only one comes last.
            var specific = new RegexVerificator(new Regex("Acme"), new Regex(@"IPC-20\d"));
            var brandOnly = new RegexVerificator(new Regex("Acme"));
            Assert.True(specific.CompareTo(verificator) < 0);
            Assert.True(verificator.CompareTo(brandOnly) < 0);
            Assert.Equal(VerificationType.Allowed, brandOnly.IdentifyDevice(new DeviceInformation { BrandName = "Acme", ModelName = "NVR-8" }));
        }

    
        // PermissiveOnvifVerificator: the ONVIF finder's verificator that takes any device, whatever its brand and model.
        [Fact]
        public void PermissiveOnvifVerificatorAllowsAnyDevice()
        {
            var device = new Gardalor.IpDevices.Discovery.DeviceInformation { IpAddress = "127.0.0.1", BrandName = "Nobody", ModelName = "X-1" };
            Assert.Equal(Gardalor.IpDevices.Discovery.VerificationType.Allowed, new PermissiveOnvifVerificator().IdentifyDevice(device));
        }
    }
}
