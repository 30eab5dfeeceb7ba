using System;
using System.Net;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Part proc17 (issue 27): 081's raw "update_server" (UpdateServerProcessor, UpdateModule) and "silverlight"
    // (SilverlightRequestProcessor, ConnectionModule), answered by the running main server.
    [Collection("Environment.ExitCode")]
    public class Proc17Tests
    {
        private static HttpStatusCode Status(string url, string user)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            if (user != null)
                request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(
                    System.Text.Encoding.UTF8.GetBytes(user + ":" + MD5Helper.MD5Hash("pass").ToLowerInvariant()));
            request.Timeout = 10000;
            request.ReadWriteTimeout = 10000;
            request.KeepAlive = false;
            try
            {
                using (var answer = (HttpWebResponse)request.GetResponse())
                    return answer.StatusCode;
            }
            catch (WebException e) when (e.Response != null)
            {
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        // "update_server": a caller without credentials is asked for them; a signed-in user's file name that is empty,
        // holds a path or starts with a dot is refused (400); an updater that is not in the update folder is an error
        // (500) and the server keeps running.
        [Fact]
        public void ServerUpdateChecksTheUpdaterNameAndFile()
        {
            ClientServerProcsTests.WithServer((url, services) =>
            {
                var query = url + "update_server?serverIp=127.0.0.1&serverPort=80&filename=";
                Assert.Equal(HttpStatusCode.Unauthorized, Status(query + "setup.exe", null));
                Assert.Equal(HttpStatusCode.BadRequest, Status(query, "admin"));
                Assert.Equal(HttpStatusCode.BadRequest, Status(query + "..%2Fsetup.exe", "admin"));
                Assert.Equal(HttpStatusCode.BadRequest, Status(query + ".setup.exe", "admin"));
                Assert.Equal(HttpStatusCode.InternalServerError, Status(query + Guid.NewGuid() + ".exe", "admin"));
            });
        }

        // "silverlight" is answered by the server's static files' processor without credentials: a file it does not
        // have gets its default answer (400), where an unknown request is 404.
        [Fact]
        public void SilverlightIsAnsweredByTheStaticFilesProcessor()
        {
            ClientServerProcsTests.WithServer((url, services) =>
            {
                Assert.Equal(HttpStatusCode.BadRequest, Status(url + "silverlight/" + Guid.NewGuid() + ".xap", null));
                Assert.Equal(HttpStatusCode.NotFound, Status(url + "nosuchrequest" + Guid.NewGuid().ToString("N"), null));
            });
        }
    }
}
