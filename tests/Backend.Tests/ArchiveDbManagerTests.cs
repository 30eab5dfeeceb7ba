using System;
using System.Collections.Generic;
using Alrelin.ZalraRo.Lib;
using FirebirdSql.Data.FirebirdClient;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class ArchiveDbManagerTests
    {
        // Needs the Firebird 3 server of .ci/run on 127.0.0.1:3050 (SYSDBA, "masterkey" or FIREBIRD_PASSWORD).
        // Track elements are archived the way the tracker's events are (ArchiveQueryService.SaveEvent into the FDB0
        // manager's TRACKELEMENT table); the archive's track search (FindTrackedElements -> FirebirdArchiveDbManager's
        // FINDTRACKS search) finds the one whose step crosses the drawn line, with its box in parts of the frame.
        [Fact]
        public void TrackSearchFindsTheArchivedTrackElementThatCrossesTheLine()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "archive-db-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "db"));
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "-R 777 " + dir).WaitForExit(); // the server process writes there
            Guid drive = Guid.NewGuid(), channel = Guid.NewGuid(), crossing = Guid.NewGuid();
            var time = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var config = new ArchiveConfig();
            config.FirebirdConfig.User = "SYSDBA";
            config.FirebirdConfig.Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            config.FirebirdConfig.Pooling = false;
            var service = new ArchiveQueryService(new OneDriveArchive(drive, dir, time.AddHours(-1), time.AddHours(1)), config, null, false);
            service.StartRun();
            try
            {
                // Moves right along the frame's middle, from x 0.25 to 0.75 (tracker units 0..65000), a 0.1 x 0.1 box.
                Save(service, channel, crossing, time, 16250, 48750);
                // Stays in the frame's left quarter.
                Save(service, channel, Guid.NewGuid(), time.AddSeconds(1), 3000, 6000);
                // A flush saves the records the save thread has taken off its queue (one a pass): one flush a record,
                // and one more.
                for (int i = 0; i < 3; i++)
                    Assert.True(service.IsReady());

                var search = new InteractiveSearchParams
                {
                    fromTime = time.AddMinutes(-1), toTime = time.AddMinutes(1), objectsNum = 10, forward = true,
                    ChannelParams = new List<InteractiveSearchChannelParams>
                    {
                        new InteractiveSearchChannelParams { Channel = channel, FromTime = time.AddMinutes(-1), ToTime = time.AddMinutes(1) },
                    },
                    // The vertical line through the frame's middle.
                    TrackerSearchParams = new TrackerSearchParams { Left = 0.5, Top = 0, Right = 0.5, Bottom = 1, Mode = RequestMode.LineCrossBoth },
                };
                Assert.Equal(1, service.FindTrackedElements(Guid.Empty, new List<Guid> { channel }, search, ArchiveTypes.Archive, out List<FramePartLink> links));
                FramePartLink link = Assert.Single(links);
                Assert.Equal(crossing, link.id);
                Assert.Equal(channel, link.srcid);
                Assert.Equal(time, link.timestmp);
                Assert.Equal(0.2, link.position.X, 6); // centre 0.25, width 0.1
                Assert.Equal(0.45, link.position.Y, 6);
                Assert.Equal(0.1, link.position.Width, 6);

                // Moving right across a line drawn downwards is the tripwire's first direction only.
                search.TrackerSearchParams.Mode = RequestMode.LineCrossDir2;
                Assert.Equal(0, service.FindTrackedElements(Guid.Empty, new List<Guid> { channel }, search, ArchiveTypes.Archive, out links));
                search.TrackerSearchParams.Mode = RequestMode.LineCrossDir1;
                Assert.Equal(1, service.FindTrackedElements(Guid.Empty, new List<Guid> { channel }, search, ArchiveTypes.Archive, out links));
            }
            finally
            {
                service.IsChannelActive(10000);
                System.IO.Directory.Delete(dir, true);
            }
        }

        static void Save(ArchiveQueryService service, Guid channel, Guid track, DateTime time, int x, int xNext)
        {
            var element = new TrackElementEvent
            {
                ID = track, FirstTime = time.ToFileTimeUtc(), EventTime = time,
                XLib = (ushort)x, YLib = 32500, WLib = 6500, HLib = 6500,
                XNextLib = (ushort)xNext, YNextLib = 32500, WNextLib = 6500, HNextLib = 6500,
            };
            service.SaveEvent(time, ArchiveDbConverter.TryConvertToArchiveDbData(
                CoreEvent.CreateChannelEvent(channel, element, null, EventCategories.System)), ArchiveTypes.Archive);
        }

        // The archive's drives as the event databases see them: one drive, holding one part over the given hours.
        sealed class OneDriveArchive : IArchiveService
        {
            readonly Guid _drive;
            readonly string _directory;
            readonly DateTime _start, _finish;

            public OneDriveArchive(Guid drive, string directory, DateTime start, DateTime finish)
            {
                _drive = drive; _directory = directory; _start = start; _finish = finish;
            }

            public Guid CreateArchiveDrive(DateTime time, bool isNew, ArchiveTypes archiveType) { return _drive; }
            public ArchiveLogicDriveConfig GetDriveConfig(Guid driveId)
            {
                return driveId == _drive ? new ArchiveLogicDriveConfig { ArchiveBaseDirectory = _directory } : null;
            }
            public List<ArchiveLogicDrivePart> GetLogicDriveParts(ArchiveTypes archiveType)
            {
                return new List<ArchiveLogicDrivePart> { new ArchiveLogicDrivePart(_drive, _drive, _start, _finish) };
            }
            public DateTime? GetLastArchiveTime(Guid driveId) { return _start; }
            public bool IsReady() { return true; }
            public bool TryGetDriveSize(Guid driveId, out long size) { throw new NotSupportedException(); }
            public void DeleteOlderThan(double days) { throw new NotSupportedException(); }
            public void Refresh() { throw new NotSupportedException(); }
            public void SetArchiveStart(DateTime time) { throw new NotSupportedException(); }
            public bool TryGetArchiveStart(Guid driveId, out DateTime time) { throw new NotSupportedException(); }
            public List<ArchiveLogicDrivePart> GetLogicDriveParts() { throw new NotSupportedException(); }
        }
    }
}
