using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using AcsNetworkServer;
using CalraTec;
using ExternalSystemDataSync.Common;
using Gardalor;
using Gardalor.ExternalSystemSync;
using MiteNo;
using Xunit;

namespace Backend.Tests
{
    // Issue 46: the access-control integration (024) reads the outside system's data: the face provider factory its
    // plug-in (MiteNoDefenition, loaded by PluginFactory) registers for the external system connects, with the
    // integration's general settings as the host hands them (JSON), to the server's network service (a stand-in on
    // 127.0.0.1) and lists its employee groups (the tree, flattened) and employees, and a person with the person's
    // groups (up to the top one) and photos.
    public class Syte17Tests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static IExternalFaceProvider Connect(NetworkServer server)
        {
            var factory = PluginFactory.GetDeviceRegistry().FaceProviderFactories[MiteNoDefenition.FaceSyncId];
            var settings = new RusGuardGeneralSettings { ServerPath = server.Url, UserName = "Admin", Password = "" };
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(settings);
            var provider = factory.CreateConnectionAsync(json, Guid.NewGuid());
            Assert.True(provider.Wait(30000));
            return provider.Result;
        }

        [Fact]
        public void FaceProviderReadsTheServersGroupsEmployeesAndPhotos()
        {
            using (var server = new NetworkServer(FreePort()))
            {
                var staff = new AcsEmployeeGroup { ID = "g2", Name = "Staff", EmployeeGroups = new AcsEmployeeGroup[0] };
                server.AddGroup(new AcsEmployeeGroup { ID = "g1", Name = "Office", EmployeeGroups = new[] { staff } });
                server.AddEmployee(new AcsEmployeeFull { ID = "e1", FirstName = "Ann", SecondName = "B", LastName = "Lee", EmployeeGroupID = "g2" },
                    new byte[] { 1, 2, 3 }, new byte[] { 4 });
                server.AddEmployee(new AcsEmployeeFull { ID = "e2", FirstName = "Bob", LastName = "Ray", EmployeeGroupID = "g1", IsRemoved = true });

                using (var provider = Connect(server))
                {
                    Assert.Equal(1, server.SessionCount);
                    Assert.Equal(1, provider.GetGroupsCountAsync().Result);
                    var groups = provider.GetGroupsAsync(0, 100).Result.ToList();
                    Assert.Equal(new[] { "g1", "g2" }, groups.Select(g => g.ExternalId));
                    Assert.Equal("Staff", groups[1].Name);

                    var persons = provider.GetPersonsAsync(0, 100).Result.ToList();
                    Assert.Equal("e1", Assert.Single(persons).ExternalId);
                    Assert.Equal("Lee", persons[0].SecondName);
                    Assert.Empty(provider.GetPersonsAsync(100, 100).Result);

                    var person = provider.FindPersonWithPhotoByIdAsync("e1").Result;
                    Assert.Equal(new[] { "g2", "g1" }, person.ExternalGroupsIds);
                    Assert.Equal(new[] { "AQID", "BA==" }, person.FaceImagesInBase64);
                    Assert.Equal(MiteNoDefenition.FaceSyncId.ToString(), person.ExternalSystemId);
                    Assert.Null(provider.FindPersonWithPhotoByIdAsync("e2").Result);
                }
                Assert.Equal(0, server.SessionCount);
            }
        }

        private sealed class Log : IMcLogger
        {
            public readonly List<string> Lines = new List<string>();
            public string Name { get { return "RusGuard"; } }
            private void Add(string line) { lock (Lines) Lines.Add(line); }
            public void LogInfo(string info) { Add(info); }
            public void LogError(string info) { Add(info); }
            public void LogException(Exception e, string info) { Add(info); }
            public void LogDebug(string info) { Add(info); }
            public void LogDebugException(Exception ex, string info) { Add(info); }
            public void LogInfoException(Exception ex, string info) { Add(info); }
        }

        // The settings window's connection test (GeneralSettingsViewModel's command runs RusGuardClient.TestConnectionAsync):
        // a session opens on the server; a port nothing listens on is "can't connect", written to the plug-in's log.
        [Fact]
        public void ConnectionTestTellsAReachableServerFromAClosedPort()
        {
            var log = new Log();
            using (var server = new NetworkServer(FreePort()))
            {
                var settings = new RusGuardGeneralSettings { ServerPath = server.Url, UserName = "Admin", Password = "" };
                var status = RusGuardClient.TestConnectionAsync(settings, log);
                Assert.True(status.Wait(30000));
                Assert.Equal(ConnectionStatus.Ok, status.Result);
                Assert.Equal(1, server.SessionCount);
            }
            var closed = new RusGuardGeneralSettings { ServerPath = "http://127.0.0.1:" + FreePort() + "/LNetworkServer/LNetworkService.svc" };
            var refused = RusGuardClient.TestConnectionAsync(closed, log);
            Assert.True(refused.Wait(30000));
            Assert.Equal(ConnectionStatus.CantConnect, refused.Result);
            Assert.Contains("Can't connect", Assert.Single(log.Lines));
        }

        [Fact]
        public void PersonAskedForBeforeTheGroupsWereReadIsAnExternalSystemError()
        {
            using (var server = new NetworkServer(FreePort()))
            {
                server.AddEmployee(new AcsEmployeeFull { ID = "e1", FirstName = "Ann", LastName = "Lee", EmployeeGroupID = "g1" });
                using (var provider = Connect(server))
                {
                    var error = Assert.Throws<AggregateException>(() => provider.FindPersonWithPhotoByIdAsync("e1").Wait(30000));
                    var external = Assert.IsType<ExternalSystemException>(error.InnerException);
                    Assert.IsType<KeyNotFoundException>(external.InnerException);
                }
            }
        }
    }
}
