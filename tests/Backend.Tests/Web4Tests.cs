using System;
using System.IO;
using System.Net;
using System.Text;
using Basic.Device.Analysts.Events;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Issue 27 (part web4): 081's request processors still out before, registered by ConnectionModule and answered by
    // the running main server (no licence key).
    [Collection("Environment.ExitCode")]
    public class Web4Tests
    {
        private static Tuple<HttpStatusCode, string> Get(string url, string user)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (user != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                    Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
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

        // The live events of the channels a signed-in user may watch ("event"): a filter must name an event type of
        // the HTTP API, and a request that reaches no running channel is answered with its reason.
        [Fact]
        public void LiveEventsAreAskedForByASignedInUserOfAKnownType()
        {
            ClientServerProcsTests.WithServer((url, services) =>
            {
                Assert.Equal(HttpStatusCode.Unauthorized, Get(url + "event", null).Item1);
                var unknown = Get(url + "event?filter=" + Guid.NewGuid(), "viewer");
                Assert.Equal(HttpStatusCode.BadRequest, unknown.Item1);
                Assert.Contains("\"error_message\": \"Wrong filter option. Event not found.\"", unknown.Item2);
                var none = Get(url + "event?filter=" + typeof(CameraBuiltInAreaEntranceEvent).GUID, "viewer");
                Assert.Contains("\"error_message\": \"Channels not found\"", none.Item2);
            });
        }
    }
}
