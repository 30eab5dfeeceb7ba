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
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 6 (part ev): a channel's events saved in the archive's events database. The channel is wired as
    // ServerHost.InitOneChannel wires it (its analyser made with the server's archive as ArchiveWriter, the analyser's
    // event queue attached to the live channel, the channel's events coming through its ServerEventReceiver), the
    // channel registered with the archive as RegisterArchiveChannels does (ServerHost.AddArchiveChannel); the archive
    // is started with Init over a drive loaded from disk, on the Firebird 3 server of .ci/run on 127.0.0.1:3050.
    [Collection("Environment.ExitCode")]
    public class ArchiveChannelEventsTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-channel-events-" + Guid.NewGuid().ToString("N"));

        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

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
        public void ChannelEventOfARunningChannelIsSavedInTheArchivesEventsDatabase()
        {
            Guid driveId = Guid.NewGuid();
            var baseDir = Path.Combine(_dir, "drive1");
            Directory.CreateDirectory(Path.Combine(baseDir, "db"));
            new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveChannelSet.DefaultArchiveId, baseDir).Serialize();
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("chmod", "-R 777 " + _dir).WaitForExit(); // the Firebird server writes there
            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml"));
            config.FirebirdConfig.User = "SYSDBA";
            config.FirebirdConfig.Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            config.FirebirdConfig.Pooling = false;

            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = run.Services.Resolve<ServerStateHolder>();
                for (var i = 0; i < 300 && state.GetServerState() != ServerStates.Failed; i++)
                    Thread.Sleep(100);

                var chDef = new SecChannel { Id = Guid.NewGuid(), Name = "cam" };
                var archive = new ArchiveChannelSet(config, true, new ArchiveDrivesService(), null, new ConfigReader());
                archive.SetArchiveEnabled(ArchiveChannelSet.DefaultArchiveId, true);
                Assert.True(ServerHost.AddArchiveChannel(archive, ArchiveChannelSet.DefaultArchiveId, chDef.Id, chDef.Name, ArchiveChannelType.Main, ServerHost.CreateEmptyThinningPlan()));
                var drives = new List<ArchiveDriveSettings>
                {
                    new ArchiveDriveSettings { DriveName = _dir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000 },
                };
                ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, null, drives, drives, new List<Guid>(), new List<string>(), config, ArchiveChannelSet.DefaultArchiveId);
                archive.Init();
                try
                {
                    var eventReceiver = new ServerEventReceiver(chDef.Id);
                    eventReceiver.Start();
                    var channel = new RealTimeCameraChannel(true) { ChannelId = chDef.Id, CameraService = new Camera(), EventReceiver = eventReceiver };
                    var analyser = ServerHost.CreateChannelAnalyser(chDef, null, archive, archive, eventReceiver, false, null);
                    try
                    {
                        channel.AttachEventQueue(analyser.Id, analyser.EventQueue);
                        channel.StartEventsProcessing();
                        analyser.StartAllProcessing();

                        // A tracked object's step on the channel (the one event type the events database keeps in its
                        // special log, EventLogOnly), raised as the server raises a channel's events (ServerHost.DistributeCoreEvent,
                        // ExternalEventProcessor): through the channel's ServerEventReceiver.
                        var time = DateTime.UtcNow;
                        var track = Guid.NewGuid();
                        var element = new TrackElementEvent
                        {
                            ID = track, FirstTime = time.ToFileTimeUtc(), EventTime = time,
                            XLib = 16250, YLib = 32500, WLib = 6500, HLib = 6500,
                            XNextLib = 48750, YNextLib = 32500, WNextLib = 6500, HNextLib = 6500,
                        };
                        eventReceiver.GenerateEvent(CoreEvent.CreateChannelEvent(chDef.Id, element, null, EventCategories.None));

                        var options = new FindSpecialEventsOptions(SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { chDef.Id }),
                            typeof(TrackElementEvent).GUID, null, time.AddMinutes(-1), time.AddMinutes(1), true, 0, 10, null, ArchiveTypes.Video, null);
                        List<IArchiveEvent> events;
                        var deadline = DateTime.UtcNow.AddSeconds(4); // the archive worker saves its queue once a second
                        do
                            Assert.True(archive.QueryService.IsReady());
                        while (archive.QueryService.FindSpecialEvents(options, out events) == 0 && DateTime.UtcNow < deadline);
                        IArchiveEvent found = Assert.Single(events);
                        Assert.Equal(chDef.Id, found.ChannelId);
                        Assert.Equal(track, Assert.IsType<TrackElementEvent>(found.RawEvent).ID);
                    }
                    finally
                    {
                        analyser.Dispose();
                        channel.Dispose();
                    }
                }
                finally
                {
                    archive.Shutdown();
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
