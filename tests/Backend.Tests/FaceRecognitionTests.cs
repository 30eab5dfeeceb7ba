using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Events;
using FaceRecognition.Settings;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class FaceRecognitionTests
    {
        private const int Width = 64, Height = 48;
        private static readonly Guid AnalystId = new Guid("a202c213-5e53-4ba0-93a3-a761274bcba8");

        // A picture: a bright square on a dark ground, at the left or the right.
        private static byte[] Picture(bool left)
        {
            var data = new byte[Width * Height * 3];
            for (var y = 0; y < Height; y++)
                for (var x = 0; x < Width; x++)
                    for (var c = 0; c < 3; c++)
                        data[(y * Width + x) * 3 + c] = (byte)((left ? x < Width / 2 : x >= Width / 2) && y > 8 && y < 40 ? 220 : 30);
            return data;
        }

        private static byte[] Jpeg(byte[] rgb)
        {
            using (var bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb))
            using (var stream = new MemoryStream())
            {
                for (var y = 0; y < Height; y++)
                    for (var x = 0; x < Width; x++)
                    {
                        var i = (y * Width + x) * 3;
                        bitmap.SetPixel(x, y, Color.FromArgb(rgb[i], rgb[i + 1], rgb[i + 2]));
                    }
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        // The server's plug-in host loads the face recognition plug-in; its analyst, on a channel, keeps a person added
        // by command in the face database (Firebird) and recognizes the person on the channel's frames, while a frame
        // of someone else raises an unrecognized face.
        [Fact]
        public void AnalystRecognizesAPersonAddedByCommand()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p is FaceRecognitionPlugin);
            var analyst = host.CreateAnalyst(AnalystId);
            // The SDK's folder as the analyst finds it (no registry value here); the database lies under it, and the
            // Firebird server reads a relative path from its own folder, /tmp.
            var sdkPath = (string)typeof(FaceAnalyst).GetMethod("GetSdkPath", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(analyst, null);
            var serverDir = Path.Combine("/tmp", sdkPath);
            Cleanup(sdkPath, serverDir);
            Directory.CreateDirectory(Path.Combine(sdkPath, "etc"));
            File.WriteAllText(Path.Combine(sdkPath, "etc", "frsdk.cfg"), "FRSDK.Substitutions.INSTALLDIR = MAINDIR\n");
            Directory.CreateDirectory(serverDir);
            var chmod = new System.Diagnostics.ProcessStartInfo("sh", "-c \"chmod 777 $DIR\"") { UseShellExecute = false };
            chmod.EnvironmentVariables["DIR"] = serverDir; // the Firebird server writes there
            System.Diagnostics.Process.Start(chmod).WaitForExit();
            var events = new List<FaceDetectedNotifyEvent>();
            analyst.GenerateEvent = (e, alarm) => { lock (events) events.Add((FaceDetectedNotifyEvent)e); };
            try
            {
                analyst.Initialize(Guid.NewGuid(), null, new PluginEnvironment
                {
                    pluginSettings = new PluginSettings { channelSpecificSettings = new FaceRecognition.Settings.ChannelSettings(), generalSettings = new GeneralSettings() }
                });
                var motion = new MotionMap(new short[1, 1], new List<MotionObject>());
                analyst.ProcessFrame(new ImageData(Width, Height, Picture(true), DateTime.UtcNow, 24, Width * 3), motion, null);

                var person = new FaceRecord { LastName = "Ivanov", FirstName = "Ivan" };
                var patterns = new FacePatterns();
                patterns.Array.Add(new FacePattern(new ImageCompressed24Bit { Data = Jpeg(Picture(true)) }, new FaceCompressedIndex(null)));
                var added = (FaceCommandResult)analyst.ProcessCommand(new AddPersonCommand(person, patterns, null));
                Assert.False(added.IsCommandFail);
                var persons = (GetPersonsCommandResult)analyst.ProcessCommand(new GetPersonsCommand());
                Assert.Equal("Ivanov", persons.Persons[person.Id].LastName);

                var known = SeeFace(analyst, events, Picture(true));
                Assert.True(known.IsIdentified);
                Assert.Equal(person.Id, known.FaceId);
                Assert.Equal("Ivanov Ivan", known.Comment);
                Assert.False(SeeFace(analyst, events, Picture(false)).IsIdentified);

                // The licence's count (10 until the server tells another) is kept: the eleventh person is refused.
                FaceCommandResult last = null;
                for (var i = 0; i < 10; i++)
                    last = (FaceCommandResult)analyst.ProcessCommand(new AddPersonCommand(new FaceRecord { LastName = "P" + i }, patterns, null));
                Assert.NotNull(last.ErrorMessage);
                Assert.Equal(10, ((GetPersonsCommandResult)analyst.ProcessCommand(new GetPersonsCommand())).Persons.Count);
            }
            finally
            {
                analyst.Dispose();
                Cleanup(sdkPath, serverDir);
            }
        }

        // The 3DiVi engine's module (over the SDK bridge's stand-in), configured from the SDK folder's capturer
        // settings: its analyzer finds the face on a frame, and its storage matches it with the index of a person's
        // photo kept in its stored form, but not the face of another picture.
        [Fact]
        public void ThreeDiViEngineMatchesAFrameWithAPersonsPhoto()
        {
            var root = Path.Combine(Path.GetTempPath(), "threedivi-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "conf", "facerec"));
            File.WriteAllText(Path.Combine(root, "conf", "facerec", "common_capturer4.xml"), "<capturer><min_size>0</min_size><max_size>0</max_size></capturer>");
            var engine = new FaceRecognitionEngine();
            try
            {
                engine.Configure(root, new FaceSettings());
                engine.SetLimits(Width, Height);
                var storage = engine.GetStorage();
                var serializer = engine.GetIndexSerializer();
                using (var analyzer = engine.GetAnalyzer())
                {
                    var photo = new FacePattern(null, new FaceCompressedIndex(null)) { CompressedPhoto = new ImageCompressed24Bit { Data = Jpeg(Picture(true)) } };
                    var personId = Guid.NewGuid();
                    storage.AddIndex(serializer.Decompress(serializer.Compress(analyzer.CreateIndex(photo))), personId);

                    Guid found;
                    Assert.True(storage.TryFindMatch(analyzer.DetectFaces(DateTime.UtcNow, Picture(true), Width, Height, Width * 3).Single().Index, 0.9, out found));
                    Assert.Equal(personId, found);
                    Assert.False(storage.TryFindMatch(analyzer.DetectFaces(DateTime.UtcNow, Picture(false), Width, Height, Width * 3).Single().Index, 0.9, out found));
                }
            }
            finally
            {
                engine.Dispose();
                Directory.Delete(root, true);
            }
        }

        // The server loads the face detector's plug-in; its client (WPF, so not loaded under Mono) hands out a copy of
        // a channel's settings that is not the original, and marks out no zones.
        [Fact]
        public void FaceDetectorClientCopiesAChannelsSettings()
        {
            Assert.Contains(PluginFactory.GetDeviceRegistry().Plugins, p => p is FaceDetectorPlugin);
            IVideoAnalystClient client = new FaceDetectorClient();
            var settings = new FaceDetector.Common.FaceDetectorSettings(FaceDetector.Common.FdModes.OptimizedQuality);

            var copy = (FaceDetector.Common.FaceDetectorSettings)client.GetChannelSpecificSettingsCopy(settings);

            Assert.NotSame(settings, copy);
            Assert.Equal(FaceDetector.Common.FdModes.OptimizedQuality, copy.Mode);
            Assert.Empty(client.GetZones(copy));
        }

        // The server loads the older FaceVACS plug-in too: its events and its analyst become known under their own ids,
        // beside the face recognition plug-in's analyst (which keeps its id); the host makes the FaceVACS analyst.
        [Fact]
        public void FaceVacsPluginRegistersItsEventsAndAnalyst()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p is FaceVACSPlugin.PluginDefinition);
            Assert.Contains(typeof(FaceVACSPlugin.FaceDetectedNotifyEvent), host.ExternalEventTypes);
            Assert.Contains(typeof(FaceVACSPlugin.FaceRecognizedEvent), host.ExternalEventTypes);
            Assert.NotEqual(typeof(FaceVACSPlugin.FaceVACSRecognition), host.Analysts[AnalystId].AnalystType);

            var analyst = host.CreateAnalyst(typeof(FaceVACSPlugin.FaceVACSRecognition).GUID);
            try
            {
                Assert.IsType<FaceVACSPlugin.FaceVACSRecognition>(analyst);
                Assert.Contains(analyst, FaceVACSPlugin.PluginDefinition.Instances);
            }
            finally
            {
                analyst.Dispose();
            }
            Assert.DoesNotContain(analyst, FaceVACSPlugin.PluginDefinition.Instances);
        }

        // Frames of a picture until the analyst raises a face event for it (the engine answers a frame late).
        private static FaceDetectedNotifyEvent SeeFace(VideoAnalyst analyst, List<FaceDetectedNotifyEvent> events, byte[] picture)
        {
            lock (events) events.Clear();
            var motion = new MotionMap(new short[1, 1], new List<MotionObject>());
            for (var i = 0; i < 100; i++)
            {
                analyst.ProcessFrame(new ImageData(Width, Height, (byte[])picture.Clone(), DateTime.UtcNow, 24, Width * 3), motion, null);
                lock (events)
                    if (events.Count > 0)
                        return events[0];
                Thread.Sleep(50);
            }
            throw new TimeoutException("no face event");
        }

        private static void Cleanup(params string[] dirs)
        {
            foreach (var dir in dirs)
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
        }
    }
}
