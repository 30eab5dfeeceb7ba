using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ExternalSystemDataSync.Settings;
using ExternalSystemDataSync.SyncStatus;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Stubs.FaceModule;
using Xunit;

namespace Backend.Tests
{
    // The external-system data synchronization (066) as the server joins it (its module's services, the plug-ins' face
    // provider factories, its start), against the face module's stand-in: the file-system system's photos become the
    // face module's persons, and a person whose photo is gone is deleted on the next pass.
    public class ExternalSystemDataSyncTests
    {
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 60000)
                Thread.Sleep(20);
        }

        [Fact]
        public void PhotosOfTheFileSystemBecomeTheFaceModulesPersons()
        {
            var folder = Path.Combine(Path.GetTempPath(), "faces-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "Lee Ann.jpg"), new byte[] { 1, 2, 3 });
            // The face module's port is the settings' port only while no common configuration names the server: one left
            // in the machine's store by an earlier test is put aside for this test.
            var commonConfigs = new[] { "", ".bak", ".tmp" }.Select(e => AppPaths.GetCommonConfigFilePath() + e).Where(File.Exists).ToList();
            foreach (var file in commonConfigs)
                File.Move(file, file + ".aside");
            var modifier = new SingleServerConfigModifier(false);
            var savedSettings = modifier.TryGetServerSettings();
            var syncId = Guid.NewGuid();
            // The face module's API is this server's: at the port the server's configuration gives it (its settings' port
            // while no common configuration names the server).
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var freePort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var sync = new SynchronizationSettings(syncId, true, 10, 200, new ModuleSettings("root", "pass", ModuleName.FaceModuleLight),
                JsonHelper.Serialize(new FileSystemFaceSyncSettings(folder)), FaceProviderFactory.FileSystemSystemId, null);
            modifier.SaveServerSettings(new ServerSettings
            {
                ServerPort = freePort,
                IsExternalSystemDataSynchronizationEnabled = true,
                ExternalSystemDataSynchronizationSettingsJsonString = SynchronizationSettings.SerializeSettings(new List<SynchronizationSettings> { sync })
            });
            try
            {
                using (var faceModule = new FaceModuleServer("root", "pass", "light", modifier.GetServerPort()))
                {
                    var registry = new ServiceRegistry2();
                    new DependencyRegistrationVisitor().RegisterServices(registry, null);
                    registry.RegisterInstance(modifier);
                    var storage = registry.Resolve<IExternalSystemStorage>();
                    foreach (var factory in PluginFactory.GetDeviceRegistry().FaceProviderFactories)
                        storage.AddFaceProviderFactory(factory.Key, factory.Value);
                    var synchronizer = registry.Resolve<IExternalSystemSynchronizer>();
                    try
                    {
                        synchronizer.Start();
                        WaitFor(() => faceModule.Faces.Count == 1);
                        var face = Assert.Single(faceModule.Faces);
                        Assert.Equal(Gardalor.MD5Helper.MD5Hash("Lee Ann.jpg"), (string)face["external_id"]);
                        Assert.Equal(syncId.ToString("D"), (string)face["external_sys_id"]);
                        Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3 }), (string)face["face_images"][0]);

                        Gardalor.Rest.RestResource status;
                        Assert.True(registry.Resolve<Gardalor.Rest.IRestResourcesResolver>()
                            .TryResolveResourceByResourcePath("/api/external-system-data-synchronization/" + syncId, out status));
                        WaitFor(() => ((SynchronizationStatusWithShortDescription)status.Get()).Status == SynchronizationStatus.SuccessfullyCompleted);
                        Assert.Equal(SynchronizationStatus.SuccessfullyCompleted, ((SynchronizationStatusWithShortDescription)status.Get()).Status);

                        File.Delete(Path.Combine(folder, "Lee Ann.jpg"));
                        WaitFor(() => faceModule.Faces.Count == 0);
                        Assert.Empty(faceModule.Faces);
                    }
                    finally
                    {
                        synchronizer.Stop();
                    }
                }
            }
            finally
            {
                if (savedSettings != null)
                    modifier.SaveServerSettings(savedSettings);
                else
                    new Gardalor.Util.CycledFileKeeper<ServerSettings>(AppPaths.GetServerSettingsFilePath()).Clear();
                Directory.Delete(folder, true);
                foreach (var file in commonConfigs)
                {
                    File.Delete(file);
                    File.Move(file + ".aside", file);
                }
            }
        }
    }
}
