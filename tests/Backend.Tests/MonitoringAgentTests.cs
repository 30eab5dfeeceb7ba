using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // The monitoring agent's program (001_Json, build/MonitoringAgent): MonitoringHost over ConfigReaderModule runs the
    // agent, which reads this server's stored configuration, polls the server's information and pushes this machine's
    // state with it to the monitoring server named there.
    public class MonitoringAgentTests
    {
        [Fact]
        public void AgentPushesThisMachineAndItsServerToTheMonitoringServer()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();

            var config = new CommonConfig("system");
            var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
            config.AddServer(server);
            config.MonitoringInfo = new MonitoringInfo
            {
                MonitoringIsEnabled = true,
                MonitoringUrl = "127.0.0.1:" + port,
                MonitoringUserName = "watcher",
                MonitoringPass = "abc",
                ServerForMonitoring = new List<Guid> { server.Id }
            };
            var configFolder = Path.GetDirectoryName(AppPaths.GetCommonConfigFilePath());
            var before = Directory.Exists(configFolder) ? Directory.GetFiles(configFolder).ToDictionary(f => f, File.ReadAllBytes) : new Dictionary<string, byte[]>();
            new SingleServerConfigModifier(false).SaveSingleServerConfig(new SingleServerConfig(config));
            // The agent's program (build/MonitoringAgent) with its alert-message settings: without them it starts nothing.
            var agentConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MonitoringAgent.exe.config");
            var shipped = File.Exists(agentConfig) ? File.ReadAllText(agentConfig) : null;
            File.WriteAllText(agentConfig, "<configuration><appSettings><add key=\"TelegramBotToken\" value=\"test-bot\" />" +
                "<add key=\"TelegramChatId\" value=\"1\" /></appSettings></configuration>");
            Process agent = null;
            try
            {
                using (var listener = new HttpListener())
                {
                    listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                    listener.Start();
                    agent = Process.Start(new ProcessStartInfo("mono", "MonitoringAgent.exe")
                        { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false });

                    // The server's information (none here) and the pushes come to the one listener; a push made
                    // before the first reading of this machine carries no computer info.
                    JObject pushed = null;
                    var until = DateTime.UtcNow.AddSeconds(60);
                    while (pushed == null && DateTime.UtcNow < until)
                    {
                        var got = listener.GetContextAsync();
                        Assert.True(got.Wait(60000));
                        var context = got.Result;
                        if (context.Request.Url.AbsolutePath == "/serverinfo")
                        {
                            var answer = Encoding.UTF8.GetBytes("{}");
                            context.Response.OutputStream.Write(answer, 0, answer.Length);
                            context.Response.Close();
                            continue;
                        }
                        Assert.Equal("/api/SaveMonitoringInfo", context.Request.Url.AbsolutePath);
                        string body;
                        using (var reader = new StreamReader(context.Request.InputStream))
                            body = reader.ReadToEnd();
                        context.Response.Close();
                        var sent = JObject.Parse(body);
                        if (sent["Data"]["ComputerInfo"].Type != JTokenType.Null && sent["Data"]["ServerInfo"].Type != JTokenType.Null)
                            pushed = sent;
                    }

                    Assert.NotNull(pushed);
                    Assert.Equal("watcher", (string)pushed["Login"]);
                    Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", (string)pushed["Password"]);
                    Assert.Equal(server.Id, (Guid)pushed["Data"]["ServerId"]);
                    Assert.Equal("127.0.0.1:" + port, (string)pushed["Data"]["ServerUrl"]);
                    Assert.True((double)pushed["Data"]["ComputerInfo"]["TotalRamMb"] > 0);
                }
            }
            finally
            {
                // The agent runs until its process ends; the machine's configuration is put back.
                if (agent != null && !agent.HasExited)
                    agent.Kill();
                agent?.WaitForExit();
                if (shipped != null)
                    File.WriteAllText(agentConfig, shipped);
                foreach (var file in Directory.GetFiles(configFolder).Except(before.Keys))
                    File.Delete(file);
                foreach (var file in before)
                    File.WriteAllBytes(file.Key, file.Value);
            }
        }
    }
}
