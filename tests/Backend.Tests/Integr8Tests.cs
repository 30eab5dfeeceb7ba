using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using ConfigStorage.StorageProviding;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Analysis.FaceRecognition;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.MessengerBotIntegrationDTO;
using Xunit;

namespace Backend.Tests
{
    [Collection("Environment.ExitCode")]
    public class Integr8Tests
    {
        private sealed class Connector : IMessengerBotConnector
        {
            public readonly List<string> Calls = new List<string>();
            public readonly TaskCompletionSource<CommonConfig> Sent = new TaskCompletionSource<CommonConfig>();
            public bool IsConnected { get; private set; }
            public event Action IsConnectedChanged;
            public Task ConnectAsync() { Calls.Add("connect"); IsConnected = true; return Task.FromResult(0); }
            public Task DisconnectAsync() { Calls.Add("disconnect"); IsConnected = false; return Task.FromResult(0); }
            public Task SendFrameAsync(FrameWithSystemToken frame) { return Task.FromResult(0); }
            public Task SendServerInfoAsync(ServerInfoResponse serverSystemDesc) { return Task.FromResult(0); }
            public Task<bool> TrySendConfigAsync(CommonConfig config) { Sent.TrySetResult(config); return Task.FromResult(true); }
            public Task SendNotificationAsync(Notification notification) { return Task.FromResult(0); }
            public Task SendMonitoringEventAsync(SystemMonitoringEvent systemMonitoringEvent) { return Task.FromResult(0); }
            public Task RemoveChannelAsync(Guid channelId) { Calls.Add("remove " + channelId); return Task.FromResult(0); }
        }

        private sealed class Monitor : ISessionControl
        {
            public readonly List<string> Calls = new List<string>();
            public void Open() { Calls.Add("open"); }
            public void Close() { Calls.Add("close"); }
        }

        // The bot service follows the settings of the running server: enabled, it connects, opens the channels'
        // monitoring and asks this server over Http for its storage id (only the storage's own server pushes the
        // configuration); a new token removes the old token's channel; disabled, it disconnects.
        [Fact]
        public void MessengerBotServiceFollowsTheBotServiceSettings()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                // The store this server is attached to stands elsewhere (a clean machine has none saved yet).
                var common = reader.TryGetSingleServerConfig().Config;
                var superUser = AuthInfo.CreateFromStrings(common.SuperUser, common.SuperPass);
                run.Services.Resolve<IConfigServiceHost>().StorageService.SaveStorageInfo(superUser, new StorageInfo(superUser, new ServerLocation("http://127.0.0.1:9000", null), Guid.NewGuid()));
                var connector = new Connector();
                var monitor = new Monitor();
                var service = new MessengerBotService(monitor, connector, reader);
                var first = Guid.NewGuid();
                var second = Guid.NewGuid();
                var account = new AccountCredential();

                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = first, CompanyAccount = account } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { "connect" }, connector.Calls);
                Assert.Equal(new[] { "open" }, monitor.Calls);
                Assert.True(service.IsBotServiceConnected);
                // This server's id is not the id of the storage it keeps (StorageInfo.StorageId), so it pushes no configuration.
                Assert.False(connector.Sent.Task.IsCompleted);

                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = second, CompanyAccount = account } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { "connect", "remove " + first, "disconnect", "connect" }, connector.Calls);

                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = second, IsBotServiceIntegrationDisabled = true } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal("disconnect", connector.Calls[connector.Calls.Count - 1]);
                Assert.Equal(new[] { "open", "close", "open", "close" }, monitor.Calls);
                Assert.False(service.IsBotServiceConnected);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private sealed class Frames : IFaceImagePreparingService
        {
            public byte[] Frame;
            public Task<byte[]> GetPhotoAsync(AuthInfo authInfo, Guid channelId, DateTime bestShotTime) { return Task.FromResult(Frame); }
        }

        // The face photo of a face event: the frame at the best shot with the face's place (fractions of the frame)
        // marked, as JPEG; an empty frame gives no photo.
        [Fact]
        public void FaceImageServiceMarksTheFaceOnTheFrame()
        {
            byte[] jpeg;
            using (var frame = new Bitmap(200, 100))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(frame))
                    graphics.Clear(Color.White);
                frame.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray();
            }
            var frames = new Frames { Frame = jpeg };
            var service = new FaceImageService(frames);
            var photo = service.GetFacePhotoAsync(AuthInfo.GetDefault(), new FaceDetectedNotifyEventAttachments(Guid.NewGuid(), 0.25, 0.5, 0.5, 0.25, 0.9), Guid.NewGuid(), DateTime.Now).Result;
            using (var marked = new Bitmap(new MemoryStream(photo)))
            {
                Assert.Equal(200, marked.Width);
                var edge = marked.GetPixel(100, 50);
                Assert.True(edge.R - edge.G > 50, edge.ToString());
                Assert.True(marked.GetPixel(20, 20).G > 200, marked.GetPixel(20, 20).ToString());
            }

            frames.Frame = new byte[0];
            Assert.Null(service.GetFacePhotoAsync(AuthInfo.GetDefault(), new FaceDetectedNotifyEventAttachments(Guid.NewGuid(), 0.25, 0.5, 0.5, 0.25, 0.9), Guid.NewGuid(), DateTime.Now).Result);
        }
    }
}
