using System;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ServerUpdate;
using Gardalor.Config;
using Gardalor.MobilePush;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Requests;
using Xunit;

namespace Backend.Tests
{
    // A server update package pushed in packets (PushServerUpdatePacketRequestProcessor over PushFileRequestProcessor):
    // each packet through a new processor, as ClientServerMgr makes one a request.
    public class ServerUpdatePushTests
    {
        private sealed class UpdateState : ServerUpdateController
        {
            public string Directory;
            public ServerUpdateStates State = ServerUpdateStates.ServerIsUpToDate;
            public ServerUpdateStates GetState() { return State; }
            public void SetState(ServerUpdateStates state) { State = state; }
            public string GetUpdatePacketDirectoryPath() { return Directory; }
            public ServerUpdateInfo GetServerUpdateInfo() { return new ServerUpdateInfo { ServerUpdateState = State }; }
            public void RunRevert() { }
            public void RunUpdate() { }
        }

        private static readonly AuthInfo Root = AuthInfo.CreateFromStrings("root", "pass");

        private static void Push(UpdateState state, byte[] bytes, long offset, bool first, bool last)
        {
            var config = new CommonConfig { SuperUser = "root", SuperPass = "pass" };
            IServerRequestProcessor processor = new PushServerUpdatePacketRequestProcessor(new Authorizator(new CommonConfigHolder(config)), state, new PlatformServicesProvider());
            processor.Process(new PushServerUpdatePacketRequest("http://127.0.0.1:8080", Root) { Bytes = bytes, BytesOffset = offset, IsFirstPacket = first, IsLastPacket = last });
        }

        private static byte[] Package()
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddEntry("metadata.xml", "<UpdatePackageMetadata><Version>9.9.9</Version></UpdatePackageMetadata>");
                    zip.Save(memory);
                }
                return memory.ToArray();
            }
        }

        [Fact]
        public void APackagePushedInPacketsIsUnpackedIntoTheUpdateFolderAndMarksItReceived()
        {
            var root = Path.Combine(Path.GetTempPath(), "srvupd_" + Guid.NewGuid().ToString("N"));
            var state = new UpdateState { Directory = Path.Combine(root, "ServerUpdate") };
            Directory.CreateDirectory(state.Directory);
            File.WriteAllText(Path.Combine(state.Directory, "old.txt"), "previous package");
            try
            {
                var package = Package();
                var half = package.Length / 2;
                Push(state, package.Take(half).ToArray(), 0, true, false);
                Assert.Equal(ServerUpdateStates.Recieving, state.State);
                Assert.False(File.Exists(Path.Combine(state.Directory, "old.txt")));
                Push(state, package.Skip(half).ToArray(), half, false, true);

                Assert.Equal(ServerUpdateStates.ServerRecieved, state.State);
                Assert.Contains("9.9.9", File.ReadAllText(Path.Combine(state.Directory, "metadata.xml")));
                Assert.False(File.Exists(state.Directory + ".zip"));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void APacketThatDoesNotContinueTheFileAbortsTheReceive()
        {
            var root = Path.Combine(Path.GetTempPath(), "srvupd_" + Guid.NewGuid().ToString("N"));
            var state = new UpdateState { Directory = Path.Combine(root, "ServerUpdate") };
            try
            {
                Push(state, new byte[] { 1, 2, 3 }, 0, true, false);
                Assert.Throws<RequestProcessorException>(() => Push(state, new byte[] { 4 }, 5, false, false));
                Assert.Equal(ServerUpdateStates.ServerIsUpToDate, state.State);
                Assert.False(File.Exists(state.Directory + ".zip"));
                // Refused while the server upgrades.
                state.State = ServerUpdateStates.Upgrading;
                Assert.Throws<Gardalor.ServerUpdate.Exceptions.ServerUpdateStateException>(() => Push(state, new byte[] { 1 }, 0, true, true));
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        // The mobile push devices' registry the inactive-device sweeper (IDisposableService) checks: MobileDeviceStorage
        // over its XML file beside the program.
        [Fact]
        public void ARegisteredDeviceIsKeptAcrossRestartsWithItsSystem()
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobilePush\\PushConfig.xml");
            try
            {
                IMobilePushDeviceRegistry registry = new MobileDeviceStorage();
                Assert.True(registry.AddDevice(new MobilePushAppleDeviceInfo { Token = "ABC" }));

                IMobilePushDeviceRegistry restarted = new MobileDeviceStorage();
                var device = Assert.Single(restarted.MobilePushDevices);
                Assert.Equal(MobilePushOs.Apple, device.MobileOs);
                Assert.True(restarted.IsDeviceRegistered(new MobilePushAndroidDeviceInfo { Token = "abc" }));
                Assert.True(restarted.RemoveDevice(device));
                Assert.Empty(new MobileDeviceStorage().Devices);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
