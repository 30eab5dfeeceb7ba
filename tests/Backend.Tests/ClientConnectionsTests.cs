using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientSession;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // The server's connected clients, through the running main server (as ServerStartTests runs it) and the requests
    // and commands of 081 its ConnectionModule registers. A client's session keep-alive needs the licence and is
    // refused over HTTP without a key; the server's request locator (ClientServerMgr, as a proxying locator calls it)
    // hands the same request to its processor, which the user's rights are checked by (RequestAccessValidator). Remote
    // client connections are counted through the running server's web-socket command processors.
    [Collection("Environment.ExitCode")]
    public class ClientConnectionsTests
    {
        [Fact]
        public void AClientsSessionKeepAliveKeepsItsConnectionAmongTheServersConnectedClients()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                var op = new User { Name = "op", DisplayName = "Operator", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } };
                config.AddUser(op);
                var auth = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                var refused = Assert.Throws<WebException>(() => ServerExecutor.Send(new ClientSessionKeepAliveRequest(url, auth)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);

                // Through the server's locator, as the request manager hands it on with the client's connection.
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50123), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var request = new ClientSessionKeepAliveRequest(url, auth);
                var processor = run.Services.Resolve<IRequestProcessorLocator>().ProcessRequest(request,
                    new RequestParameters(client, null, null, null, new AuthorizedUserContext(op), auth, null));
                Assert.Empty(processor.Process(request));
                Assert.Empty(processor.Process(request));

                var connections = Assert.IsType<ClientConnectionsService>(run.Services.Resolve<ConnectedClientsInfoStorage>()).GetAllConnections();
                var connection = Assert.Single(connections);
                Assert.Equal(client.ClientId, connection.ClientId);
                Assert.Equal("op", connection.UserName);
                // The connection's address is taken with its port; the user's display name stays with it.
                Assert.Equal("127.0.0.1:50123", connection.IpAddress);
                Assert.Equal("Operator", connection.DisplayName);
                Assert.Equal(ClientType.Desktop, connection.ClientType);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // A remote client connection another server counts here (web-socket commands through the running server's
        // command processors): a user's clients are taken up to the group's limit; a client already counted is taken
        // again; a removed connection frees its place.
        [Fact]
        public void RemoteClientConnectionsAreCountedPerUserUpToTheGroupsLimit()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                // The start goes on in the background: stopped before it ends, it would open the server's port after the stop.
                var state = ServerRuns.WaitForStart(run);
                var processors = run.Services.Resolve<ICommandProcessor>();
                var connection = new StreamStatisticsTests.Connection();
                var server = Guid.NewGuid();
                var first = Guid.NewGuid();
                var second = Guid.NewGuid();
                Func<Guid, bool> tryAdd = client =>
                {
                    var id = Guid.NewGuid();
                    var json = "{\"requestId\":\"" + id + "\",\"commandType\":10,\"serverId\":\"" + server + "\",\"clientId\":\"" + client
                        + "\",\"user\":{\"Name\":\"op\",\"Group\":{\"Name\":\"Operators\",\"LimitOfClientConnectionsPerUser\":1}}}";
                    Assert.True(processors.ProcessCommand(CommandType.TryAddClientConnection, connection).ProcessCommandAsync(json).Wait(5000));
                    CommandResponse answer;
                    lock (connection.Sent)
                        answer = Assert.Single(connection.Sent, r => r.RequestId == id);
                    Assert.Equal(MessageCode.Result, answer.MessageCode);
                    return (bool)JObject.Parse(Encoding.UTF8.GetString(answer.Payload))["IsAddedClientConnection"];
                };
                try
                {
                    Assert.True(tryAdd(first));
                    Assert.True(tryAdd(first));
                    Assert.False(tryAdd(second));

                    var removeId = Guid.NewGuid();
                    var remove = "{\"requestId\":\"" + removeId + "\",\"commandType\":12,\"serverId\":\"" + server
                        + "\",\"expiredClientConnections\":[{\"ClientId\":\"" + first + "\",\"UserName\":\"op\"}]}";
                    Assert.True(processors.ProcessCommand(CommandType.RemoveClientsConnections, connection).ProcessCommandAsync(remove).Wait(5000));
                    lock (connection.Sent)
                        Assert.Equal(MessageCode.Success, Assert.Single(connection.Sent, r => r.RequestId == removeId).MessageCode);
                    Assert.True(tryAdd(second));
                }
                finally
                {
                    processors.ShutdownAsync().Wait();
                }
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
