using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands.PTZ;
using Gardalor.IpDevices.Commands.PTZ.Position;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // The Dortevik integration's requests (081's HTTP raw request processors of the site's integrations, registered by
    // ConnectionModule): refused by the running main server (no licence key) while the server's settings leave the
    // integration off; the cameras' statuses "getcameras" answers, from the server's channel status provider.
    [Collection("Environment.ExitCode")]
    public class DortevikIntegrationTests
    {
        // "getcameras" (Dortevik integration, no sign-in) is refused with its JSON error while the server's settings leave
        // the integration off (as a fresh server's do).
        [Fact]
        public void CamerasOfTheDortevikIntegrationAreRefusedWhileItIsOff()
        {
            ConfigStorageCommandsTests.AdminConfig();
            ConfigStorageCommandsTests.Channels = null;
            var run = ConfigStorageCommandsTests.RunWithRunningChannels(out var url);
            try
            {
                var refused = Assert.Throws<WebException>(() => WebRequest.Create(url + "getcameras").GetResponse().Dispose());
                using (var answer = (HttpWebResponse)refused.Response)
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                    Assert.Contains("Dortevik integration is not enabled in server settings", reader.ReadToEnd());
                }
            }
            finally
            {
                run.Stop();
            }
        }

        // The cameras' statuses "getcameras" answers: the enabled channels numbered in the configuration's order; a
        // channel just started (no subscriber yet, the camera statistics' start-up state) is "working".
        [Fact]
        public void CamerasStatusesNumberTheEnabledChannelsAndTakeAStartingOneAsWorking()
        {
            ConfigStorageCommandsTests.AdminConfig();
            var disabled = new SecChannel { Name = "off", IsDisabled = true };
            var running = new SecChannel { Name = "cam" };
            ConfigStorageCommandsTests.Config.ChannelsConfig.AddChannel(ConfigStorageCommandsTests.Config.ChannelsConfig.RootSecObject, disabled);
            ConfigStorageCommandsTests.Config.ChannelsConfig.AddChannel(ConfigStorageCommandsTests.Config.ChannelsConfig.RootSecObject, running);
            var channels = new ConfigStorageCommandsTests.RunningChannels { Channel = new Gardalor.RealTimeFrameProviding.RealTimeCameraChannel(true, true) { ChannelId = running.Id } };
            var statuses = new ChannelStatusProvider(new ConfigStorageCommandsTests.OwnServer(), channels).GetChannelStatuses();
            var json = JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(new CameraListResponse { Cameras = statuses }));
            var camera = Assert.Single((JArray)json["cameras"]);
            Assert.Equal(running.Id, (Guid)camera["id"]);
            Assert.Equal(0, (int)camera["channel"]);
            Assert.Equal("working", (string)camera["status"]);
        }

        // "execute" (the Dortevik integration's PTZ commands, no sign-in) is refused with its JSON error while the
        // server's settings leave the integration off (as a fresh server's do).
        [Fact]
        public void PtzExecuteOfTheDortevikIntegrationIsRefusedWhileItIsOff()
        {
            ConfigStorageRequestsTests.Config = new CommonConfig("system") { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("secret") };
            var run = ConfigStorageRequestsTests.RunWithoutChannels(out var url);
            try
            {
                var refused = Assert.Throws<WebException>(() => WebRequest.Create(url + "execute?action=getposition").GetResponse().Dispose());
                using (var answer = (HttpWebResponse)refused.Response)
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.BadRequest, answer.StatusCode);
                    Assert.Contains("Dortevik integration is not enabled in server settings", reader.ReadToEnd());
                }
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The answer's status and body, an error status included.
        internal static Tuple<HttpStatusCode, string> Get(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
                return Tuple.Create(response.StatusCode, reader.ReadToEnd());
        }

        // The Dortevik integration's requests (the server as a device, a channel's live and archive RTSP addresses, its
        // archive's stretches) are refused with their JSON error while the server's settings leave the integration off (as
        // they do by default).
        [Fact]
        public void DortevikRequestsAreRefusedWithTheirErrorWhileTheIntegrationIsOff()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                // The settings file the fresh server wrote, read as at its next start (the cache the processors read
                // holds the settings read last).
                Assert.NotNull(services.Resolve<Gardalor.ConfigProviding.ISingleServerConfigReader>().TryGetServerSettings());
                foreach (var request in new[] { "getdeviceinfo", "getliveurl?cameraid=" + Guid.NewGuid(), "getarchiveurl", "getarchiveranges" })
                {
                    var answer = Get(url + request);
                    Assert.Equal(HttpStatusCode.BadRequest, answer.Item1);
                    Assert.Contains("\"error_message\": \"Dortevik integration is not enabled in server settings\"", answer.Item2);
                }
            });
        }
    }
}
