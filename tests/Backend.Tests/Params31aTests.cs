using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part params31a (issues 29-31, session 31): the written ONVIF device client (006 OnvifClients.cs DeviceClient) now
    // sends what its first-commit callers ask: the capability categories of GetCapabilities and GetServices'
    // IncludeCapability (an element the ONVIF schema requires), against Dev24vTests' stand-in camera (127.0.0.1, port 0).
    [Collection("LogFacade.LogManager")]
    public class Params31aTests
    {
        private static string Body(List<string> requests, string operation)
        {
            lock (requests)
                return requests.FirstOrDefault(r => r.StartsWith(operation + " ")) ?? string.Join(" | ", requests.ToArray());
        }

        // OnvifCameraBase (the profile T client under DeviceCapabilitiesProvider) asks all categories and the services
        // without their capabilities.
        [Fact]
        public void OnvifCameraBaseAsksAllCategoriesAndServicesWithoutCapabilities()
        {
            var answers = new Dictionary<string, string>(Dev24vTests.Answers)
            {
                ["GetServices"] = "<GetServicesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Service><Namespace>http://www.onvif.org/ver20/media/wsdl"
                    + "</Namespace><XAddr>{0}/onvif/media2</XAddr></Service></GetServicesResponse>",
                ["GetProfiles"] = "<GetProfilesResponse xmlns=\"http://www.onvif.org/ver20/media/wsdl\"><Profiles token=\"m1\"><Name>main265</Name></Profiles></GetProfilesResponse>",
            };
            var requests = new List<string>();
            var camera = Dev24vTests.OnvifCamera(requests, answers, 0);
            try
            {
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false,
                    false, false, new Dictionary<int, ExternalNetworkPortInfo> { [80] = new ExternalNetworkPortInfo(port, true) }, null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H265 } };
                var provider = (NetworkDeviceBase)Activator.CreateInstance(typeof(NetworkDeviceBase).Assembly.GetType("DeviceCapabilitiesProvider", true), conParams, subParams);

                provider.EndGetCapabilities(provider.BeginGetCapabilities(null, null));

                string capabilities = Body(requests, "GetCapabilities");
                Assert.True(Regex.IsMatch(capabilities, @"<(\w+:)?Category[^>]*>All</"), capabilities);
                string services = Body(requests, "GetServices");
                Assert.True(Regex.IsMatch(services, @"<(\w+:)?IncludeCapability[^>]*>false</"), services);
            }
            finally
            {
                camera.Stop();
            }
        }

        // 072's DeviceServiceResolver asks the services with their capabilities and gives the events service's path on
        // its own address.
        [Fact]
        public void ParsecDeviceServiceResolverAsksServicesWithCapabilities()
        {
            var answers = new Dictionary<string, string>
            {
                ["GetServices"] = "<GetServicesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Service><Namespace>http://www.onvif.org/ver10/events/wsdl"
                    + "</Namespace><XAddr>{0}/onvif/events</XAddr></Service></GetServicesResponse>",
            };
            var requests = new List<string>();
            var camera = Dev24vTests.OnvifCamera(requests, answers, 0);
            try
            {
                string xaddr = "http://127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;
                var type = typeof(NetworkDeviceBase).Assembly.GetType("DeviceServiceResolver", true);
                var resolver = Activator.CreateInstance(type, xaddr);
                var task = (Task<string>)type.GetMethod("GetEventsUrlAsync").Invoke(resolver, null);
                Assert.True(task.Wait(TimeSpan.FromSeconds(30)), "no answer");

                Assert.Equal(xaddr + "/onvif/events", task.Result);
                string services = Body(requests, "GetServices");
                Assert.True(Regex.IsMatch(services, @"<(\w+:)?IncludeCapability[^>]*>true</"), services);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
