using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Monitoring;
using Gardalor.MonitoringClient;
using Gardalor.MonitoringServer;
using Newtonsoft.Json;
using SylaFen.Json;
using Xunit;

namespace Backend.Tests
{
    // The monitoring server (109), started as its program starts it, watching the running main server: it reports the
    // server, and what the server's monitoring agent pushes (the agent's pusher straight to it, or the agent's JSON
    // passed on by the main server as the monitoring's proxy) is what it reports of the server's machine, to the XML
    // queries and to its clients' system state; the client's settings screen reads and applies its settings.
    [Collection("Environment.ExitCode")]
    public class MonitoringServerTests : IClassFixture<MonitoringServerRun>
    {
        private readonly MonitoringServerRun _run;

        public MonitoringServerTests(MonitoringServerRun run)
        {
            _run = run;
        }

        [Fact]
        public void TheMonitoringServerReportsTheWatchedServerAsItsAgentPushesIt()
        {
            var monitoring = _run.Url;
            var serverPort = _run.ServerPort;
            // The server's worker finds the server answering.
            XElement server = null;
            for (var i = 0; i < 600 && (server == null || (string)server.Element("is_available") != "true"); i++)
            {
                Thread.Sleep(100);
                server = QueryServer(monitoring, serverPort);
            }
            Assert.Equal("true", (string)server.Element("is_available"));
            Assert.Equal(ServerContext.GetServerId(), (Guid)server.Element("id"));

            // The server's agent pushes its machine (its pusher over the server's configuration, which names the
            // monitoring server).
            var config = new CommonConfig("system");
            config.AddServer(new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = serverPort } });
            config.MonitoringInfo = new MonitoringInfo
            {
                MonitoringIsEnabled = true,
                MonitoringUrl = monitoring,
                MonitoringUserName = "watcher",
                MonitoringPass = "abc",
                ServerForMonitoring = new List<Guid> { config.Servers.First().Id }
            };
            var agentState = new MonitoringState();
            agentState.SetComputerInfo(new ComputerInfo { Cpu = 37.4, RamMb = 2048, TotalRamMb = 8192, Adapters = new List<SylaFen.Json.NetworkAdapterInfo>() });
            new MonitoringPusher(agentState, new ConfigCache(new StoredConfig(config), 15000)).PushMonitoringInfoAsync().Wait();
            server = QueryServer(monitoring, serverPort);
            Assert.Equal("37", (string)server.Element("cpu"));
            Assert.Equal("2048", (string)server.Element("ram"));

            // Passed on by the main server, the monitoring's proxy (its configuration names it).
            _run.ServerMonitoringInfo.MonitoringUrl = monitoring;
            _run.ServerMonitoringInfo.ProxySettings.IsProxyServerEnabled = true;
            Assert.Equal(HttpStatusCode.OK, Post("http://127.0.0.1:" + serverPort + "/SaveMonitoringInfo", Push("127.0.0.1:" + serverPort, 64.6, 4096)));

            // The clients' system state: the same machine, over the server's threshold.
            var state = (VideoSystemState)new MonitoringSystemStateRequest(monitoring).Execute();
            var performance = state.serverStates["http://127.0.0.1:" + serverPort].ServerInformation.PerformServerInfo;
            Assert.True(performance.IsAvailable);
            Assert.Equal(65, performance.CurrentCPU);
            Assert.Equal(4096, performance.CurrentRAM);
            Assert.True(performance.IsCPUAlarm);

            // A push about a server it does not watch is refused.
            Assert.Equal(HttpStatusCode.NotFound, Post(monitoring + "/api/SaveMonitoringInfo", Push("127.0.0.1:1", 10, 10)));
        }

        [Fact]
        public void TheClientReadsTheSettingsTheMonitoringServerSavesAndStartsFrom()
        {
            // As the client's login and settings screen ask (MainWindow, SettingsControl).
            var settings = (MonitoringCommonConfig)new CommonConfigRequest(_run.Url, AuthInfo.CreateFromStrings(string.Empty, string.Empty)).Execute();
            Assert.Equal("127.0.0.1:" + _run.ServerPort, settings.ServerSettings.Single().ServerUrl);
            settings.SnmpInterval = 77;
            settings.ServerSettings.Single().Alarm_cpu = 90;
            Assert.Null(ServerRequester.SendCommand(new ApplyMonitoringCommonConfigRequest(_run.Url, settings)));

            var saved = (MonitoringCommonConfig)new CommonConfigRequest(_run.Url, AuthInfo.CreateFromStrings(string.Empty, string.Empty)).Execute();
            Assert.Equal(77, saved.SnmpInterval);
            Assert.Equal(90, saved.ServerSettings.Single().Alarm_cpu);
            Assert.Equal(_run.Url, "http://127.0.0.1:" + saved.Port);
        }

        // The server's alert mail (its EmailSender): a mail server that offers STARTTLS but whose encrypted session does
        // not come up is not sent the message (and the login) again without encryption.
        [Fact]
        public void TheAlertMailIsNotResentInClearWhenTheEncryptedSessionFails()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var mails = 0;
            var serving = new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var reader = new StreamReader(client.GetStream()))
                        using (var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true })
                        {
                            writer.WriteLine("220 mail");
                            string line;
                            while ((line = reader.ReadLine()) != null && !line.StartsWith("STARTTLS") && !line.StartsWith("QUIT"))
                            {
                                if (line.StartsWith("MAIL"))
                                    mails++;
                                if (line.StartsWith("DATA"))
                                {
                                    writer.WriteLine("354 go");
                                    for (var text = reader.ReadLine(); text != null && text != "."; text = reader.ReadLine())
                                    {
                                    }
                                }
                                writer.WriteLine(line.StartsWith("EHLO") ? "250-mail\r\n250 STARTTLS" : "250 ok");
                            }
                            // STARTTLS is answered, but no TLS session follows; QUIT ends a mail that was sent.
                            writer.WriteLine(line != null && line.StartsWith("QUIT") ? "221 bye" : "220 go");
                        }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true };
            serving.Start();
            try
            {
                var sender = new EmailSender("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "user", "secret") { From = "server@example.com" };
                sender.ToList.Add("admin@example.com");
                sender.SendMail("test", "Test alarm");
                Assert.Equal(0, mails);
            }
            finally
            {
                listener.Stop();
            }
        }

        // The server's stored configuration, as the agent's configuration reader gives it.
        private sealed class StoredConfig : ISingleServerConfigReader
        {
            private readonly CommonConfig _config;

            public StoredConfig(CommonConfig config)
            {
                _config = config;
            }

            public SingleServerConfig TryGetSingleServerConfig()
            {
                return new SingleServerConfig(_config);
            }

            public Guid TryGetServerId()
            {
                return _config.Servers.First().Id;
            }
        }

        private static string Push(string serverUrl, double cpu, double ramMb)
        {
            var workstation = new WorkstationInfo
            {
                ServerUrl = serverUrl,
                ComputerInfo = new ComputerInfo { Cpu = cpu, RamMb = ramMb, TotalRamMb = 8192, Adapters = new List<SylaFen.Json.NetworkAdapterInfo>() }
            };
            return JsonConvert.SerializeObject(new SerializedDataWithAuth<WorkstationInfo>("watcher", "hash", workstation));
        }

        private static XElement QueryServer(string monitoring, int serverPort)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                var answer = client.UploadString(monitoring + "/xml", "<query><query_name>get_server_state</query_name><query_params>"
                    + "<server_url>http://127.0.0.1:" + serverPort + "</server_url></query_params></query>");
                return XDocument.Parse(answer).Root.Element("server");
            }
        }

        private static HttpStatusCode Post(string url, string json)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            var body = Encoding.UTF8.GetBytes(json);
            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode;
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)ex.Response)
                    return response.StatusCode;
            }
        }
    }

    // The monitoring server (109) as its program starts it (AgentMain over MonitoringSettings.xml beside the program)
    // watching the running main server, once for the class (AgentMain is the process's).
    public sealed class MonitoringServerRun : IDisposable
    {
        private readonly ServiceRun _server;
        private readonly string _settingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AgentMain.SettingsFileName);

        public MonitoringServerRun()
        {
            _server = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            _server.Start();
            ServerRuns.WaitForStart(_server);
            ServerPort = _server.Services.Resolve<ISingleServerConfigReader>().GetServerPort();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText(_settingsFile, "<MonitoringCommonConfig><port>" + port + "</port><globalTestingInterval>1</globalTestingInterval>"
                + "<snmpTrap>false</snmpTrap><servers><MonitoringServerSettings><ServerUrl>127.0.0.1:" + ServerPort + "</ServerUrl>"
                + "<ServerLogin>root</ServerLogin><ServerPass></ServerPass><isAlarmCpu>true</isAlarmCpu><alarm_cpu>50</alarm_cpu>"
                + "</MonitoringServerSettings></servers></MonitoringCommonConfig>");
            Url = "http://127.0.0.1:" + port;
            AgentMain.Initialize();
        }

        public int ServerPort { get; private set; }

        public string Url { get; private set; }

        public MonitoringInfo ServerMonitoringInfo
        {
            get { return _server.Services.Resolve<ICommonConfigReader>().GetCommonConfig().MonitoringInfo; }
        }

        public void Dispose()
        {
            AgentMain.Release();
            File.Delete(_settingsFile);
            _server.Terminator.Terminate(0, "test");
            _server.Stop();
        }
    }
}
