using System;
using System.IO;
using System.Net;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Part ext27 (issue 27): 081's "exportarchive" (ExportArchiveProcessor in ExternalCommands/_ext.cs, registered by
    // ConnectionModule) answered by the running main server (no licence key) as a client sends it over HTTP.
    [Collection("Environment.ExitCode")]
    public class Ext27Tests
    {
        static HttpWebResponse Send(string url, string user)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;
            request.KeepAlive = false;
            if (user != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(
                    System.Text.Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        static string Refusal(string url, string user, HttpStatusCode expected)
        {
            using (var answer = Send(url, user))
            using (var body = new StreamReader(answer.GetResponseStream()))
            {
                var text = body.ReadToEnd();
                Assert.True(expected == answer.StatusCode, answer.StatusCode + " " + text);
                return text;
            }
        }

        // A signed-in user's "exportarchive" needs both times in the HTTP API's format: a missing or unreadable
        // "fromtime" is answered 400 with the reason before any archive is read; without credentials the server asks
        // for them (401). No licence gates the request in the code.
        [Fact]
        public void ExportArchiveRefusesAMissingOrBadFromTime()
        {
            ClientServerProcsTests.WithServer((url, services) =>
            {
                var channel = "exportarchive?channelid=" + Guid.NewGuid();
                Assert.Equal("Parameter \"fromtime\" should be determined in URL query",
                    Refusal(url + channel + "&totime=01.01.2026%2010:01:00", "admin", HttpStatusCode.BadRequest));
                Assert.Equal("Parsing \"fromtime\" parameter has failed",
                    Refusal(url + channel + "&fromtime=2026-01-01T10:00:00&totime=01.01.2026%2010:01:00", "admin", HttpStatusCode.BadRequest));
                Refusal(url + channel + "&fromtime=01.01.2026%2010:00:00&totime=01.01.2026%2010:01:00", null, HttpStatusCode.Unauthorized);
            });
        }

        // The interval's rules (ValidateInterval): "totime" must come after "fromtime", and the stretch may be one hour
        // at most; both are refused 400 before the archive is asked.
        [Fact]
        public void ExportArchiveRefusesABackwardOrTooLongInterval()
        {
            ClientServerProcsTests.WithServer((url, services) =>
            {
                var channel = "exportarchive?channelid=" + Guid.NewGuid();
                Assert.Equal("Parameter \"totime\" must be greater than parameter \"fromtime\"",
                    Refusal(url + channel + "&fromtime=01.01.2026%2010:00:00&totime=01.01.2026%2010:00:00", "viewer", HttpStatusCode.BadRequest));
                Assert.Equal("The time interval should not exceed 3600 seconds",
                    Refusal(url + channel + "&fromtime=01.01.2026%2010:00:00&totime=01.01.2026%2011:00:01", "viewer", HttpStatusCode.BadRequest));
            });
        }
    }
}
