using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Gardalor.Client;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration;
using Gardalor.MessengerBotIntegration.Responses;
using Gardalor.MessengerBotIntegrationDTO;
using MessengerBotIntegration;
using Xunit;

namespace Backend.Tests
{
    // The bot service's users (090): BotUserService over BotServiceClient3 and BotServiceClient2 against a bot
    // service stand-in on 127.0.0.1.
    public class Integr9Tests
    {
        private sealed class ConfigReader : ICommonConfigReader
        {
            public readonly CommonConfig Config = new CommonConfig();

            public CommonConfig GetCommonConfig() { return Config; }
        }

        [Fact]
        public void BotUsersAreReadWithTheAccountAndShownOnlyForExistingGroups()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var group = new UserGroup();
            var reader = new ConfigReader();
            reader.Config.AddUserGroup(group);
            var systemToken = Guid.NewGuid();
            reader.Config.BotServiceSettings = new BotServiceSettings
            {
                SystemToken = systemToken,
                CompanyAccount = new AccountCredential { UserName = "company", PasswordHash = "hash" }
            };
            var requests = new List<string>();
            string authorization = null;
            var bot = new HttpListener();
            bot.Prefixes.Add(url);
            bot.Start();
            var serving = Task.Run(() =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = bot.GetContext();
                    requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                    authorization = context.Request.Headers["Authorization"];
                    var body = Encoding.UTF8.GetBytes(context.Request.HttpMethod == "GET"
                        ? "[{\"Token\":\"" + Guid.NewGuid() + "\",\"Email\":\"a@mail\",\"GroupToken\":\"" + group.Id + "\"}," +
                          "{\"Token\":\"" + Guid.NewGuid() + "\",\"Email\":\"b@mail\",\"GroupToken\":\"" + Guid.NewGuid() + "\"}]"
                        : "");
                    // A user that is registered already: the service answers Conflict.
                    context.Response.StatusCode = context.Request.HttpMethod == "GET" ? 200 : 409;
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            var botUrl = new MessengerBotService2();
            botUrl.SetBotUrl(url);
            var users = new BotUserService(new BotServiceClient3(botUrl, new BotServiceClient2(reader, new ProxyFactory()), new StatusCodeMapper()), reader);
            try
            {
                var answer = users.GetBotUsersAsync().Result;
                Assert.Equal(ResultStatus.Success, answer.GetResultStatus());
                Assert.Equal("a@mail", Assert.Single(answer.Data).Email);
                Assert.Equal("b@mail", users.GetBotUserAsync("b@mail").Result.Data.Email);

                var registered = users.RegisterUserAsync(new BotUser { Token = Guid.NewGuid(), Email = "c@mail", GroupToken = group.Id }).Result;
                Assert.Equal(ResultStatus.Conflict, registered.GetResultStatus());
                Assert.Single(users.GetCachedBotUsers());
                Assert.True(serving.Wait(10000));
                Assert.Equal(new[] { "GET /api/v2/systems/" + systemToken + "/users", "POST /api/v1/systems/" + systemToken + "/users" }, requests);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("company:hash")), authorization);
            }
            finally
            {
                bot.Close();
            }

            // A service that does not answer: ConnectionError, and the list read before stays.
            Assert.Equal(ResultStatus.ConnectionError, users.RefreshUsersAsync().Result.GetResultStatus());
            Assert.Single(users.GetCachedBotUsers());
            users.ClearCache();
            Assert.Equal(ResultStatus.ConnectionError, users.GetBotUsersAsync().Result.GetResultStatus());
            Assert.Empty(users.GetCachedBotUsers());
        }
        private sealed class OwnServer : ISingleServerConfigReader
        {
            public readonly Guid ServerId = Guid.NewGuid();
            public readonly CommonConfig Config = new CommonConfig();

            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => ServerId;
        }

        // The bot's hub client (MessengerBotService3) opens its hub at the bot service's address with this server's id,
        // the system token and the company account; a service that refuses the hub fails the connect.
        [Fact]
        public void BotHubIsOpenedWithTheServerIdSystemTokenAndAccount()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var server = new OwnServer();
            server.Config.BotServiceSettings = new BotServiceSettings
            {
                SystemToken = Guid.NewGuid(),
                CompanyAccount = new AccountCredential { UserName = "company", PasswordHash = "hash" }
            };
            HttpListenerRequest negotiate = null;
            var bot = new HttpListener();
            bot.Prefixes.Add(url);
            bot.Start();
            var serving = Task.Run(() =>
            {
                var context = bot.GetContext();
                negotiate = context.Request;
                context.Response.StatusCode = 500;
                context.Response.Close();
            });
            var botUrl = new MessengerBotService2();
            botUrl.SetBotUrl(url);
            var hub = new MessengerBotService3(server, botUrl, new ProxyFactory(), null);
            try
            {
                var connect = hub.ConnectAsync();
                Assert.True(serving.Wait(10000));
                Assert.ThrowsAny<Exception>(() => connect.Wait(10000));
                Assert.False(hub.IsConnected);
                Assert.Equal("/signalr/negotiate", negotiate.Url.AbsolutePath);
                Assert.Equal(server.ServerId.ToString(), negotiate.QueryString["ServerId"]);
                Assert.Equal(server.Config.BotServiceSettings.SystemToken.ToString(), negotiate.QueryString["SystemToken"]);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("company:hash")), negotiate.Headers["Authorization"]);
            }
            finally
            {
                hub.DisconnectAsync().Wait(10000);
                bot.Close();
            }
        }
        private sealed class StunCloud : IScenarioRegistry
        {
            public int Port;

            public Task<CloudResponse<StunServerInformation>> GetStunServerInformationAsync()
            {
                return Task.FromResult(new CloudResponse<StunServerInformation>(HttpStatusCode.OK, new StunServerInformation { Host = "127.0.0.1", Port = Port }, ""));
            }
        }

        // The peer's public endpoint (047's StunEndPointDiscoverer): the STUN server the cloud names answers a binding
        // request from the peer's socket with the address it saw (a STUN stand-in on 127.0.0.1 inside the test).
        [Fact]
        public void PeerHandshakeTakesThePublicEndPointTheStunServerSaw()
        {
            var stun = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var serving = new System.Threading.Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        var request = stun.Receive(ref from);
                        var answer = new byte[32];
                        answer[0] = 0x01;
                        answer[1] = 0x01;
                        answer[3] = 12;
                        Buffer.BlockCopy(request, 4, answer, 4, 16);
                        answer[21] = 0x20;
                        answer[23] = 8;
                        answer[25] = 0x01;
                        var port = from.Port ^ 0x2112;
                        answer[26] = (byte)(port >> 8);
                        answer[27] = (byte)port;
                        var address = from.Address.GetAddressBytes();
                        var cookie = new byte[] { 0x21, 0x12, 0xA4, 0x42 };
                        for (var i = 0; i < 4; i++)
                            answer[28 + i] = (byte)(address[i] ^ cookie[i]);
                        stun.Send(answer, answer.Length, from);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true };
            serving.Start();
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                var discoverer = new StunEndPointDiscoverer(new StunCloud { Port = ((IPEndPoint)stun.Client.LocalEndPoint).Port });
                var handshake = discoverer.PerformHandshake(socket);
                Assert.True(handshake.Wait(20000));
                Assert.True(handshake.Result.Enabled);
                Assert.Equal(socket.LocalEndPoint, handshake.Result.LocalEndPoint);
                Assert.Equal(((IPEndPoint)socket.LocalEndPoint).Port, handshake.Result.RemoteEndPoint.Port);
            }
            finally
            {
                socket.Close();
                stun.Close();
            }
        }
    }
}
