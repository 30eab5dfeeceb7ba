using System;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Analysis;
using Xunit;

namespace Backend.Tests
{
    public class AnalysisMotionTests
    {
        private const int Width = 64, Height = 48;

        // A grey frame with a white 8x8 block whose top-left corner is at (x, y).
        private static IFrame FrameWithBlock(int x, int y, int second)
        {
            var data = new byte[Width * Height * 3];
            for (int i = 0; i < data.Length; i++) data[i] = 60;
            for (int row = y; row < y + 8; row++)
                for (int col = x; col < x + 8; col++)
                    for (int c = 0; c < 3; c++) data[(row * Width + col) * 3 + c] = 250;
            var image = new ImageData(Width, Height, data, new DateTime(2026, 1, 1).AddSeconds(second), 24, Width * 3);
            return new ImageDataFrame(image, second > 0);
        }

        private static MDZone Half(bool left)
        {
            var map = new byte[30, 40];
            for (int row = 0; row < 30; row++)
                for (int col = left ? 0 : 20; col < (left ? 20 : 40); col++) map[row, col] = 1;
            return new MDZone(map, 10f, 0.05f, 0.05f, Guid.NewGuid());
        }

        // The server loads the motion-detector plug-in from its Plugins folder: the plug-in registers its detector with
        // the host, and the detector created from that registration sees a moving block in its zone.
        [Fact]
        public void ServerLoadsTheMotionDetectorPluginAndItsDetectorSeesMotion()
        {
            // The server's build puts the plug-in under Plugins/MotionDetector beside the program (and the tests).
            var host = PluginFactory.GetDeviceRegistry();
            var detector = host.CreateMotionDetector();

            Assert.Contains(host.Plugins, p => p.Name == "MotionDetector.Server");
            Assert.IsType<MotionDetector>(detector);
            detector.SetZones(new[] { Half(false) });
            detector.Detect(FrameWithBlock(40, 20, 0));
            var map = detector.Detect(FrameWithBlock(48, 20, 1));
            Assert.True(map.motionObjectMap[22, 42] > 0);
            Assert.All(map.motionObjects, o => Assert.True(o.MinX >= 40 && o.MaxX < 56));
        }

        // A file of the plug-in folder that is no assembly is skipped, and a plug-in lying twice is initialized once.
        [Fact]
        public void PluginFolderWithANativeFileAndARepeatedPlugin()
        {
            var folder = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "b"));
            File.WriteAllBytes(Path.Combine(folder, "native.dll"), new byte[] { 0x7f, 0x45, 0x4c, 0x46, 2, 1, 1 });
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", "MotionDetector", "MotionDetector.Server.dll");
            File.Copy(plugin, Path.Combine(folder, "MotionDetector.Server.dll"));
            File.Copy(plugin, Path.Combine(folder, "b", "MotionDetector.Server.dll"));
            try
            {
                var host = new ServerPluginHost(null);
                host.LoadPlugins(folder);

                Assert.Single(host.Plugins);
                Assert.Equal(new[] { typeof(MotionDetector) }, host.MotionDetectorTypes);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        // A block moving in the left half: the first frame only sets the reference, then motion is seen in the left
        // zone only, around the block; a frame without change gives no motion.
        [Fact]
        public void MovingBlockIsSeenInItsZone()
        {
            var detector = new MotionDetector();
            detector.SetZones(new[] { Half(true), Half(false) });

            Assert.Null(detector.Detect(FrameWithBlock(4, 20, 0)));
            var map = detector.Detect(FrameWithBlock(12, 20, 1));

            Assert.NotNull(map);
            Assert.True(map.MotionExists);
            Assert.Equal(Width, map.Width);
            Assert.All(map.motionObjects, o => Assert.True(o.MaxX < Width / 2 && o.MinX >= 4 && o.MinY >= 20 && o.MaxY < 28));
            Assert.True(map.motionObjectMap[22, 6] > 0);
            Assert.Equal(0, map.motionObjectMap[22, 40]);

            Assert.Null(detector.Detect(FrameWithBlock(12, 20, 2)));
        }

        // A block straddling the border of two zones moves down: each zone sees the parts on its side, and the maps of
        // the two zones are merged, touching parts into one object (the strip it left and the strip it entered).
        [Fact]
        public void MotionAcrossTwoZonesIsMergedIntoWholeObjects()
        {
            var detector = new MotionDetector();
            detector.SetZones(new[] { Half(true), Half(false) });
            detector.Detect(FrameWithBlock(28, 10, 0));

            var map = detector.Detect(FrameWithBlock(28, 14, 1));

            Assert.Equal(2, map.MotionObjectsCount);
            Assert.All(map.motionObjects, o => Assert.Equal(new[] { 28, 35, 32 }, new[] { (int)o.MinX, (int)o.MaxX, o.ObjectPixelsCount }));
            Assert.Equal(new[] { 10, 18 }, map.motionObjects.Select(o => (int)o.MinY).OrderBy(y => y));
            Assert.Equal(map.motionObjectMap[10, 28], map.motionObjectMap[13, 35]);
            Assert.NotEqual(map.motionObjectMap[10, 28], map.motionObjectMap[18, 28]);
        }

        // A frame whose time does not move forward (repeated or rewound) restarts the detector: it becomes the new
        // reference, so the block's jump since the last frame is not reported.
        [Fact]
        public void RewoundFrameRestartsTheDetector()
        {
            var detector = new MotionDetector();
            detector.SetZones(new[] { Half(true) });
            detector.Detect(FrameWithBlock(4, 20, 5));

            Assert.Null(detector.Detect(FrameWithBlock(12, 20, 5)));
            Assert.NotNull(detector.Detect(FrameWithBlock(4, 20, 6)));
        }

        // Objects smaller than the zone's minimum size are dropped: a 1-pixel change is no motion.
        [Fact]
        public void ChangeSmallerThanTheMinimumObjectIsNoMotion()
        {
            var detector = new MotionDetector();
            detector.SetZones(new[] { Half(true) });
            detector.Detect(FrameWithBlock(4, 20, 0));
            var frame = FrameWithBlock(4, 20, 1);
            frame.GetBgr24Bytes()[(2 * Width + 2) * 3] = 255;
            frame.GetBgr24Bytes()[(2 * Width + 2) * 3 + 1] = 255;
            frame.GetBgr24Bytes()[(2 * Width + 2) * 3 + 2] = 255;
            Assert.Null(detector.Detect(frame));
        }
    }
}
