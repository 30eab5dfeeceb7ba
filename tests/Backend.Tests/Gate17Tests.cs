using System;
using System.Diagnostics;
using System.Threading;
using Gardalor;
using Newtonsoft.Json.Linq;
using PosTerminalStandIn;
using ProWatchHubStandIn;
using Xunit;
using ZallerenServerStandIn;

namespace Backend.Tests
{
    // Issue 45: the integrations' settings windows test the connection to their outside systems (the stand-ins on
    // 127.0.0.1, MariaDB for Ray) through the view models the windows are made with; a refused sign-in is told as such.
    // The plug-ins are loaded through the server's PluginFactory first, as the windows open from a loaded plug-in.
    public class Gate17Tests
    {
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 30000)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private static ZallerenConnectionTestViewModel Zalleren(ZallerenServer server, string password)
        {
            var settings = (VelvoVik.Settings.ZallerenGeneralSettings)Activator.CreateInstance(typeof(VelvoVik.Settings.ZallerenGeneralSettings), true);
            settings.ServerPath = "127.0.0.1";
            settings.RestServerPort = server.Port;
            settings.SignalRServerPort = server.Port;
            settings.UserName = "engineer";
            settings.Password = password;
            return new ZallerenConnectionTestViewModel(settings);
        }

        // 029: the REST test reads the door tree with a token, the SignalR test connects to the hub; both pass, or both
        // are told unauthorized on a wrong password.
        [Fact]
        public void ZallerenConnectionTestReadsTheDoorTreeAndConnectsToTheHub()
        {
            PluginFactory.GetDeviceRegistry();
            using (var server = new ZallerenServer("engineer", "secret"))
            {
                server.RootDoors.Add(new JObject { ["id"] = 1, ["name"] = "Main entrance" });
                var viewModel = Zalleren(server, "secret");
                TokenContainer tree = null;
                bool? completed = null;
                viewModel.RestResponseReceived += t => tree = t;
                viewModel.ConnectionTestsCompleted += ok => completed = ok;
                viewModel.TestConnectionCommand.Execute(null);
                WaitFor(() => completed != null);
                Assert.True(completed);
                Assert.Equal("Main entrance", Assert.Single(tree.Session.RootDoors).Name);

                viewModel = Zalleren(server, "wrong");
                completed = null;
                viewModel.ConnectionTestsCompleted += ok => completed = ok;
                viewModel.TestConnectionCommand.Execute(null);
                WaitFor(() => completed != null);
                Assert.False(completed);
                Assert.Equal(VelvoVik.Settings.GeneralSettings.ConnectionTestStatus.Unauthorized, viewModel.RestConnectionTestStatus);
                Assert.Equal(VelvoVik.Settings.GeneralSettings.ConnectionTestStatus.Unauthorized, viewModel.SignalRConnectionTestStatus);
            }
        }

        // 104: settings other than the defaults are tested as the window opens: the logical devices over REST and the
        // hub's subscribe; a user the system does not know is told as a wrong user name by both.
        [Fact]
        public void ProWatchConnectionTestTellsAnUnknownUser()
        {
            PluginFactory.GetDeviceRegistry();
            using (var hub = new ProWatchHub("operator"))
            {
                foreach (var user in new[] { "operator", "guest" })
                {
                    var settings = new TelreVan.Settings.ProWatchGeneralSettings { Ip = "127.0.0.1", RestPort = (ushort)hub.Port, SignalRPort = (ushort)hub.Port, UserName = user };
                    var expected = user == "operator" ? TelreVan.Settings.GeneralSettings.ConnectionTestStatus.TestSuccessful
                        : TelreVan.Settings.GeneralSettings.ConnectionTestStatus.WrongUserName;
                    using (var viewModel = new ProWatchConnectionTestViewModel(settings))
                        WaitFor(() => viewModel.RestConnectionTestStatus == expected && viewModel.SignalRConnectionTestStatus == expected);
                }
            }
        }

        // 074: the terminal's printer port takes the connection; once the terminal is gone the test fails.
        [Fact]
        public void PosConnectionTestConnectsToTheTerminal()
        {
            PluginFactory.GetDeviceRegistry();
            var settings = new PosTerminalPlugin.Settings.PosTerminalChannelSettings { Address = "127.0.0.1" };
            PosConnectionTestViewModel viewModel;
            using (var terminal = new PosTerminal())
            {
                settings.Port = terminal.Port;
                viewModel = new PosConnectionTestViewModel(settings);
                viewModel.TestConnectionCommand.Execute(null);
                WaitFor(() => viewModel.ConnectionStatus != null);
                Assert.Equal("OK", viewModel.ConnectionStatus);
            }
            viewModel = new PosConnectionTestViewModel(settings);
            viewModel.TestConnectionCommand.Execute(null);
            WaitFor(() => viewModel.ConnectionStatus != null);
            Assert.NotEqual("OK", viewModel.ConnectionStatus);
        }

        // 076: the settings window's check opens the Ray database; a wrong password is told as a failed sign-in.
        [Fact]
        public void RayConnectionCheckOpensTheDatabase()
        {
            PluginFactory.GetDeviceRegistry();
            using (var db = new MariaDbServer())
            {
                db.Sql("create database main; create user 'r'@'%' identified by 'p'; grant select on main.* to 'r'@'%';");
                foreach (var password in new[] { "p", "wrong" })
                {
                    var viewModel = new RayPlugin.SettingsWindowViewModel(new RayPlugin.ConnectionSettings { ServerIp = "127.0.0.1", Port = db.Port, UserName = "r", UserPassword = password });
                    viewModel.CheckConnectionCommand.Execute(null);
                    var expected = password == "p" ? RayPlugin.ConnectionStatus.Success : RayPlugin.ConnectionStatus.AuthenticationFailed;
                    WaitFor(() => viewModel.ConnectionStatus == expected);
                }
            }
        }
    }
}
