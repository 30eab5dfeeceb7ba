using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("SearchIndexFacade")] // the search index is one static structure, which SearchTests initializes too
    public class Search78Tests
    {
        // A B, G, R picture: top half red, bottom half blue.
        private static byte[] RedOverBlue(int width, int height)
        {
            var rgb = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = (y * width + x) * 3;
                    if (y < height / 2) rgb[i + 2] = 220; else rgb[i + 0] = 220;
                    rgb[i + 1] = 20;
                }
            return rgb;
        }

        // The indexator's colour clusters of an object (ColorClusterer3, as MotionMapRefiner calls it): a person in a red
        // top and blue trousers gives two clusters, the red one above, the blue one below, each its half of the pixels.
        [Fact]
        public void ObjectSplitsIntoItsColourClusters()
        {
            int width = 20, height = 40;
            var mask = new byte[width, height];
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    mask[x, y] = 1;

            List<ColorCluster> clusters = ColorClusterer3.DetectColorClusters(RedOverBlue(width, height), mask, width * 3, width, height, 1, new Rect(0, 0, width, height));

            var big = clusters.Where(c => c.clpix.Count > 0).OrderBy(c => c.clpix.Average(p => p.Y)).ToList();
            Assert.Equal(2, big.Count);
            Assert.True(big[0].clpix.All(p => p.Y < height / 2));
            Assert.True(big[1].clpix.All(p => p.Y >= height / 2));
            Assert.Equal(width * height / 2, big[0].clpix.Count);
        }
    
        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame;
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
            public void Send(ChannelStreamTypes t, RawFrame f) { NewRawFrame?.Invoke(this, new NewRawFrameEventArgs(t, f)); }
        }

        // A dark B, G, R picture with a person (red top over blue trousers, 40 by 80 pixels) at (x, y), or none (x < 0).
        private static byte[] Street(int width, int height, int x, int y)
        {
            var data = new byte[width * height * 3];
                        if (x >= 0)
                for (int row = y; row < y + 80; row++)
                    for (int col = x; col < x + 40; col++)
                    {
                        int i = (row * width + col) * 3;
                        data[i] = row < y + 40 ? (byte)40 : (byte)250;
                        data[i + 1] = 40;
                        data[i + 2] = row < y + 40 ? (byte)250 : (byte)40;
                    }
            return data;
        }

        private static MacroscopIndex Person(double[] top, double[] legs)
        {
            var person = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, top[0], top[1], top[2], 0.6, 2));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, legs[0], legs[1], legs[2], 0.4, 3));
            return new MacroscopIndex(true) { Pattern = person };
        }

        // The indexator plug-in (107's MacroscopIndexatorPlugin) registered through the server's plug-in host indexes a
        // channel that has indexing on (wired as ServerHost.InitOneChannel wires a channel with the server's motion
        // detection): a person walking through the camera's pictures is described, indexed and stored in the channel's
        // search index, and a search for a person in a red top and blue trousers finds it there.
        [Fact]
        public void IndexatorOnAChannelStoresThePersonTheSearchFinds()
        {
            Assert.Contains(typeof(MacroscopIndexatorPlugin), PluginFactory.GetDeviceRegistry().IndexatorTypes);
            // The plug-in's data beside the server: its one person pattern (white: the object's part of the box).
            string patterns = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ClassifierParameters.DataFolder, "cc", "patterns");
            Directory.CreateDirectory(patterns);
            string pattern = Path.Combine(patterns, "pattern_" + ClassTable.GetClassName(ClassTable.ClassIndices[0]) + "_0.bmp");
            using (var bitmap = new System.Drawing.Bitmap(8, 16))
            {
                for (int x = 0; x < 8; x++)
                    for (int y = 0; y < 16; y++)
                        bitmap.SetPixel(x, y, System.Drawing.Color.White);
                bitmap.Save(pattern, System.Drawing.Imaging.ImageFormat.Bmp);
            }

            const int width = 640, height = 480;
            var chDef = new SecChannel { Id = Guid.NewGuid(), Name = "street", IsMotionDetectorEnabled = true, IsIndexatorEnabled = true };
            var registry = new ServiceRegistry2();
            new FrameModule().RegisterServices(registry, null);
            registry.Register<IChannelsConfigReader, ChannelsConfigReader>();
            registry.Register<ICommonConfigReader, CommonConfigHolder>();
            registry.RegisterInstance(new CommonConfig());
            var service = registry.Resolve<FrameDecodingService>();
            var eventReceiver = new ServerEventReceiver(chDef.Id);
            eventReceiver.Start();
            using (var channel = new RealTimeCameraChannel(true) { ChannelId = chDef.Id, CameraService = new Camera(), EventReceiver = eventReceiver })
            using (var analyser = ServerHost.CreateChannelAnalyser(chDef, null, null, null, eventReceiver, false, null))
            {
                var request = new IFrameSubscriber(analyser.MotionDetectionQueueId, VideoRequiredTypes.Motion | VideoRequiredTypes.Scene,
                    analyser.MotionDecodingRequest.EstimatedSourceFrameRate);
                ChannelAnalyser.RegisterVideoRequest(request, analyser.MotionDecodingRequest);
                analyser.MotionDetectionCollector = registry.Resolve<IChannelBindingSource>().CreateCpuSyncDistributor(channel, ChannelStreamTypes.SubStreamA, request);
                analyser.StartAllProcessing();
                foreach (var x in new[] { -1, -1, 100, 160, 220, 280 })
                {
                    var collector = analyser.MotionDetectionCollector;
                    ((IDecodedFrameListener)collector).OnFrameDecoded(DecodedFrameStatus.Decoded,
                        (IDecodedFrame)((FrameServiceFactory)service).CreateByteSource(Street(width, height, x, 150), width, height));
                    var watch = Stopwatch.StartNew();
                    while (collector.DecodeNext(false) != null && watch.ElapsedMilliseconds < 5000)
                        Thread.Sleep(5);
                    Thread.Sleep(50);
                }

                // The channel's index builder stores on its own thread; the search reads the stored objects.
                var redOverBlue = Person(new double[] { 250, 40, 40 }, new double[] { 40, 40, 250 });
                List<int> found = null;
                var clock = Stopwatch.StartNew();
                while ((found == null || found.Count == 0) && clock.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(50);
                    found = SearchIndexFacade.GetIndexSearcher().FindSimilarObjectsIndexes(redOverBlue, new List<Guid> { chDef.Id });
                }
                Assert.NotEmpty(found);
                Assert.Empty(SearchIndexFacade.GetIndexSearcher().FindSimilarObjectsIndexes(
                    Person(new double[] { 40, 250, 40 }, new double[] { 128, 128, 128 }), new List<Guid> { chDef.Id }));

                // The places the index gives back for the stored objects (read by nothing built) are taken off its queue,
                // which the channels share, so a later test reads only its own.
                var queue = SearchIndexFacade.GetIndexBuilder(chDef.Id);
                List<int> places = null;
                Guid id = Guid.Empty, from = Guid.Empty;
                DateTime time = DateTime.MinValue;
                var quiet = Stopwatch.StartNew();
                while (quiet.ElapsedMilliseconds < 300)
                    if (queue.TryGetIndexes(ref places, ref id, ref time, ref from))
                        quiet.Restart();
                    else
                        Thread.Sleep(10);
            }
        }
    }
}
