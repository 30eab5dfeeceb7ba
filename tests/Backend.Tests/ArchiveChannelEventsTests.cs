using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using GardalorServer;
using Xunit;

namespace Backend.Tests
{
    // A channel's events saved in the archive's events database. The running server starts its archive (Init over a
    // drive loaded from disk, on the Firebird 3 server of .ci/run on 127.0.0.1:3050), registers the channel with it
    // (RegisterArchiveChannels: ServerHost.AddArchiveChannel), makes the analysers with it (InitializeAnalysersFabric)
    // and starts the channel (RealTimeChannelManager: the analyser's event queue attached to the live channel); an
    // event raised on the channel through its ServerEventReceiver (as ExternalEventProcessor raises one) reaches the
    // archive's events database and is found by the archive's event query.
    [Collection("Environment.ExitCode")]
    public class ArchiveChannelEventsTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-channel-events-" + Guid.NewGuid().ToString("N"));

        // The camera of the channel: no stream is asked of it here.
        sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void EventRaisedOnARunningChannelIsSavedInTheArchivesEventsDatabase()
        {
            Guid driveId = Guid.NewGuid();
            var baseDir = Path.Combine(_dir, "drive1");
            Directory.CreateDirectory(Path.Combine(baseDir, "db"));
            new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, baseDir).Serialize();
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("chmod", "-R 777 " + _dir).WaitForExit(); // the Firebird server writes there
            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml"));
            config.FirebirdConfig.User = "SYSDBA";
            config.FirebirdConfig.Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            config.FirebirdConfig.Pooling = false;
            var drives = new List<ArchiveDriveSettings>
            {
                new ArchiveDriveSettings { DriveName = _dir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000, EnableArchiveOnDrive = true, EnableDatabaseOnDrive = true },
            };

            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            ArchiveManager2 archive = null;
            RealTimeChannelManager channels = null;
            SecChannel channel = null;
            try
            {
                var state = ServerRuns.WaitForStart(run);
                // The server's settings name the drive, with the archive and its database on it.
                ServerContext.ServerSettings.archiveDrivesList.AddRange(drives);

                var devType = new DevType_RegInfo { DeviceTypeGuid = Guid.NewGuid() };
                devType.GetCameraService = (conParams, subParams) => new Camera();
                PluginFactory.GetDeviceRegistry().RegisterDevType(devType);
                channel = new SecChannel { Name = "cam", DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1:1", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) };
                var configController = run.Services.Resolve<ICommonConfigController>();
                var common = configController.GetCommonConfig();
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);

                archive = new ArchiveManager2(config, true, new ArchiveDrivesService(), run.Services.Resolve<IChannelBindingSource>(), configController);
                archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
                ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);
                Assert.True(ServerHost.AddArchiveChannel(archive, ArchiveManager2.ServerSourceId, channel.Id, channel.Name, ArchiveChannelType.Main, ServerHost.CreateEmptyThinningPlan()));
                archive.Init();

                run.Services.Resolve<IAnalyserHost>().InitializeAnalysersFabric(archive, archive, new ClusterReplicationService(null, null, null, null, null, null));
                channels = (RealTimeChannelManager)run.Services.Resolve<IRtChannelsController>();
                channels.AddChannelInServer(channel.Id, ChannelInServerType.Default);
                channels.StartRtChannel(channel.Id);

                // A tracked object's step on the channel (the event type the events database keeps in its special log).
                var time = DateTime.UtcNow;
                var track = Guid.NewGuid();
                var element = new TrackElementEvent
                {
                    ID = track, FirstTime = time.ToFileTimeUtc(), EventTime = time,
                    XLib = 16250, YLib = 32500, WLib = 6500, HLib = 6500,
                    XNextLib = 48750, YNextLib = 32500, WNextLib = 6500, HNextLib = 6500,
                };
                var receiver = Assert.IsType<ServerEventReceiver>(channels.GetRealTimeCameraChannel(channel.Id).EventReceiver);
                receiver.GenerateEvent(CoreEvent.CreateChannelEvent(channel.Id, element, null, EventCategories.None));

                var options = new FindSpecialEventsOptions(SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { channel.Id }),
                    typeof(TrackElementEvent).GUID, null, time.AddMinutes(-1), time.AddMinutes(1), true, 0, 10, null, ArchiveTypes.Video, null);
                List<IArchiveEvent> events;
                var deadline = DateTime.UtcNow.AddSeconds(60); // the archive's worker saves its queued events once a second
                do
                    Assert.True(archive.QueryService.IsReady());
                while (archive.QueryService.FindSpecialEvents(options, out events) == 0 && DateTime.UtcNow < deadline);
                IArchiveEvent found = Assert.Single(events);
                Assert.Equal(channel.Id, found.ChannelId);
                Assert.Equal(track, Assert.IsType<TrackElementEvent>(found.RawEvent).ID);
            }
            finally
            {
                if (channels != null && channel != null)
                    channels.RemoveRtChannel(channel.Id);
                if (channel != null)
                    run.Services.Resolve<ICommonConfigController>().GetCommonConfig().ChannelsConfig.RemoveSecChannel(channel.Id);
                if (archive != null)
                    archive.Shutdown();
                foreach (var drive in drives)
                    ServerContext.ServerSettings.archiveDrivesList.Remove(drive);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
