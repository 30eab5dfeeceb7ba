using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.Action_;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.CloudGateway;
using Gardalor.CloudIntegration.DataTransferObjects;
using Xunit;

namespace Backend.Tests
{
    // The cloud gateway's REST requests (047): CloudRequestExecutor against a cloud stand-in on 127.0.0.1.
    public class CloudTests
    {
        [Fact]
        public void CloudRequestSendsAccountAndReadsOnlyOkAnswers()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            string authorization = null;
            var cloud = new HttpListener();
            cloud.Prefixes.Add(url);
            cloud.Start();
            var serving = Task.Run(() =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = cloud.GetContext();
                    var found = context.Request.Url.AbsolutePath.EndsWith("/signalserver");
                    if (found)
                        authorization = context.Request.Headers["Authorization"];
                    context.Response.StatusCode = found ? 200 : 404;
                    var body = Encoding.UTF8.GetBytes("{\"ServerUrl\":\"http://signal\"}");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            try
            {
                var executor = new CloudRequestExecutor();
                var credentials = new CloudAccountCredentials("user@mail", "secret");
                var answer = executor.ExecuteRequestAsync<SignalServerInformation>(credentials, url + "api/v1/system/server/1/signalserver", HttpRequestMethod.GET, CancellationToken.None).Result;
                Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                Assert.Equal("http://signal", answer.Data.ServerUrl);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user@mail:secret")), authorization);
                var missing = executor.ExecuteRequestAsync<SignalServerInformation>(credentials, url + "api/v1/other", HttpRequestMethod.GET, CancellationToken.None).Result;
                Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
                Assert.Null(missing.Data);
                Assert.True(serving.Wait(10000));
            }
            finally
            {
                cloud.Close();
            }
            // A cloud that does not answer reads as RequestTimeout.
            var unreachable = new CloudRequestExecutor().ExecuteRequestAsync(CloudAccountCredentials.EmptyCredentials, url + "api/v1/system/1", HttpRequestMethod.DELETE, CancellationToken.None).Result;
            Assert.Equal(HttpStatusCode.RequestTimeout, unreachable.StatusCode);
        }
    }
}
