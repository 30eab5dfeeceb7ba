using System;
using System.IO;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 27 (part web2): 081's raw (HTTP) request processors still out before, registered by ConnectionModule and
    // answered by the running main server (no licence key).
    [Collection("Environment.ExitCode")]
    public class RequestProcessors2Tests
    {
        // The answer's status and body to a POST of the body (a GET without one) as the user (no credentials for a null
        // user).
        private static Tuple<HttpStatusCode, string> Post(string url, string user, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = body == null ? "GET" : "POST";
            if (user != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
            if (body != null)
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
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

        // A client's sound for a channel's loudspeaker ("sendsound"): only for a signed-in user whose group may send
        // sound, and only to a channel the server has; each refusal is answered 400 with its reason as JSON.
        [Fact]
        public void SoundIsTakenOnlyFromAUserWhoMaySendItToAKnownChannel()
        {
            ClientServerProcsTests.WithServer((url, services) =>
            {
                var config = services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "speaker", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Speakers", CanTransmitSound = true } });
                var pcm = new byte[320];
                var query = "sendsound?channelid=" + Guid.NewGuid() + "&clientid=" + Guid.NewGuid();
                Assert.Equal(HttpStatusCode.Unauthorized, Post(url + query, null, pcm).Item1);
                var refused = Post(url + query, "viewer", pcm);
                Assert.Equal(HttpStatusCode.BadRequest, refused.Item1);
                Assert.Contains("\"error_message\": \"No rights to transmit sound\"", refused.Item2);
                var unknown = Post(url + query, "speaker", pcm);
                Assert.Equal(HttpStatusCode.BadRequest, unknown.Item1);
                Assert.Contains("\"error_message\": \"Channel is not found\"", unknown.Item2);
                Assert.Contains("Parsing \\\"channelid\\\" parameter is failed", Post(url + "sendsound?channelid=x", "speaker", pcm).Item2);
            });
        }

        // The server's cameras with the analytics modules attached to each ("getcameraswithanalystmodules"), as JSON,
        // read from the server's own configuration, for a signed-in user only.
        [Fact]
        public void TheCamerasAnalyticsModulesAreListedFromTheServersConfiguration()
        {
            ClientServerProcsTests.WithServer((url, services) =>
            {
                var config = services.Resolve<ISingleServerConfigReader>().TryGetSingleServerConfig().Config;
                var channel = new SecChannel { Id = Guid.NewGuid(), Name = "cam" };
                var analyst = Guid.NewGuid();
                channel.AnalyticModules.Add(analyst);
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
                var answer = ClientServerProcsTests.GetAs("viewer", url + "getcameraswithanalystmodules");
                Assert.Equal("[{\"CameraId\":\"" + channel.Id + "\",\"AnalystIds\":[\"" + analyst + "\"]}]", answer);
                var refused = Assert.Throws<WebException>(() => new WebClient().DownloadString(url + "getcameraswithanalystmodules"));
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
            });
        }

        // A channel's HLS video ("hls") is passed on to the gateway on the port of the server's settings and the gateway's
        // answer comes back; with no gateway port the request is refused with its reason.
        [Fact]
        public void HlsIsPassedOnToTheGatewayAndItsAnswerComesBack()
        {
            ClientServerProcsTests.WithServer((url, services) =>
            {
                var settings = services.Resolve<ISingleServerConfigReader>().TryGetServerSettings();
                settings.GatewaySettings.Port = 0;
                var refused = Post(url + "hls/live.m3u8?channelid=1", "viewer", null);
                Assert.Equal(HttpStatusCode.BadRequest, refused.Item1);
                Assert.Contains("\"error_message\": \"No end point\"", refused.Item2);

                var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                settings.GatewaySettings.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                var gateway = new HttpListener();
                gateway.Prefixes.Add("http://127.0.0.1:" + settings.GatewaySettings.Port + "/");
                gateway.Start();
                try
                {
                    var served = gateway.BeginGetContext(result =>
                    {
                        var context = gateway.EndGetContext(result);
                        var bytes = Encoding.UTF8.GetBytes("#EXTM3U " + context.Request.RawUrl);
                        context.Response.ContentType = "application/vnd.apple.mpegurl";
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }, null);
                    var answer = Post(url + "hls/live.m3u8?channelid=1", "viewer", null);
                    Assert.Equal(HttpStatusCode.OK, answer.Item1);
                    Assert.Equal("#EXTM3U /hls/live.m3u8?channelid=1&localrequest=true", answer.Item2);
                    Assert.True(served.IsCompleted);
                }
                finally
                {
                    gateway.Close();
                }
            });
        }
    }
}
