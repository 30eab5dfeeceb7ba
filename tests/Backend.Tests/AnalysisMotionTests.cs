using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    // The motion detectors on frames made here: the motion-detector plug-ins loaded by the server's plug-in host (the
    // server's MotionDetector and MacroscopMotionDetector), the detector's zones, restarts and minimum object size, and the
    // filling of holes in a motion map's objects.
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

        // A motion object that came out as a ring (the outline of a 10x10 square) has its enclosed hole filled: the
        // map marks the inside as the object and the object is rebuilt with all 100 pixels.
        [Fact]
        public void EnclosedHoleOfMotionObjectIsFilled()
        {
            const int size = 20;
            var map = new short[size, size];
            var xs = new List<short>();
            var ys = new List<short>();
            for (short y = 5; y < 15; y++)
                for (short x = 5; x < 15; x++)
                    if (x == 5 || x == 14 || y == 5 || y == 14)
                    {
                        map[y, x] = 1;
                        xs.Add(x);
                        ys.Add(y);
                    }
            var motion = new MotionMap(map, new List<MotionObject> { new MotionObject(xs.ToArray(), ys.ToArray(), size, size) });

            MotionMaskProcessor.FillMotionHoles(motion, new byte[size * size * 3]);

            Assert.Equal(1, motion.motionObjectMap[10, 10]);
            Assert.Equal(0, motion.motionObjectMap[2, 2]);
            Assert.Equal(100, motion.motionObjects[0].ObjectPixelsCount);
        }

        private const int AnalysisDetectorFrameWidth = 108, AnalysisDetectorFrameHeight = 72;

        private static readonly Guid DetectorPluginId = new Guid("E867C520-AC1E-4443-AC04-781DA54104FA");

        // A grey frame with a white 18x24 block (two by two of the detector's 9x12 elements) at (x, y).
        private static IFrame AnalysisDetectorFrameWithBlock(int x, int y, int second)
        {
            var data = new byte[AnalysisDetectorFrameWidth * AnalysisDetectorFrameHeight * 3];
            for (int i = 0; i < data.Length; i++) data[i] = 60;
            for (int row = y; row < y + 24; row++)
                for (int col = x; col < x + 18; col++)
                    for (int c = 0; c < 3; c++) data[(row * AnalysisDetectorFrameWidth + col) * 3 + c] = 250;
            var image = new ImageData(AnalysisDetectorFrameWidth, AnalysisDetectorFrameHeight, data, new DateTime(2026, 1, 1).AddSeconds(second), 24, AnalysisDetectorFrameWidth * 3);
            return new ImageDataFrame(image, second > 0);
        }

        // The server's plug-in host loads the motion detector plug-in E867C520, which registers its detector; a detector
        // made from that registration learns the first frame, then finds the block that moved, over the elements it
        // covers and left, and nothing once the picture is its learned background again.
        [Fact]
        public void ServerLoadsTheMotionDetectorPluginAndItsDetectorFindsTheMovingBlock()
        {
            var host = PluginFactory.GetDeviceRegistry();
            Assert.Contains(host.Plugins, p => p.Id == DetectorPluginId);
            var type = host.MotionDetectorTypes.Single(t => t == typeof(MacroscopMotionDetector));
            var detector = (ZoneDetectorBase)Activator.CreateInstance(type, true);
            detector.SetZones(new[] { new MDZone(new byte[,] { { 1 } }, 10f, 0f, 0f, Guid.NewGuid()) });

            Assert.Null(detector.Detect(AnalysisDetectorFrameWithBlock(9, 12, 0)));
            var map = detector.Detect(AnalysisDetectorFrameWithBlock(45, 12, 1));

            Assert.NotNull(map);
            Assert.Equal(AnalysisDetectorFrameWidth, map.Width);
            Assert.Equal(2, map.MotionObjectsCount);
            Assert.Equal(new[] { 9, 45 }, map.motionObjects.Select(o => (int)o.MinX).OrderBy(x => x));
            Assert.All(map.motionObjects, o => Assert.True(o.MinY == 12 && o.MaxY == 35 && o.ObjectWidth == 18));
            Assert.Equal(0, map.motionObjectMap[50, 30]);
            Assert.Null(detector.Detect(AnalysisDetectorFrameWithBlock(9, 12, 2)));
        }
    }
}
