using System;
using System.IO;
using System.Net;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 27: 081's HTTP (raw) request processors of the site's integrations, registered by ConnectionModule and
    // answered by the running main server (no licence key).
    [Collection("Environment.ExitCode")]
    public class WebRequestProcessorsTests
    {
        // The answer's status and body, an error status included.
        private static Tuple<HttpStatusCode, string> Get(string url)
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
            ClientServerProcsTests.WithServer((url, services) =>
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

        // The cameras this server runs, with their devices, as XML ("cameras", no sign-in).
        [Fact]
        public void TheCamerasListIsTheXmlOfTheServersCameras()
        {
            ClientServerProcsTests.WithServer((url, services) =>
            {
                var answer = Get(url + "cameras");
                Assert.Equal(HttpStatusCode.OK, answer.Item1);
                // A fresh server runs no camera yet.
                var root = System.Xml.Linq.XElement.Parse(answer.Item2.Trim('\uFEFF'));
                Assert.Equal(System.Xml.Linq.XName.Get("Cameras", "http://www.video-vendor.example"), root.Name);
                Assert.Empty(root.Elements());
            });
        }
    }
}
