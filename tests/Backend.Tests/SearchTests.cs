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
using Gardalor.Analysis.SearchStructures;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("SearchIndexFacade")]
    public class SearchTests
    {
        private static MacroscopIndex Person(double[] top, double[] legs)
        {
            var person = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, top[0], top[1], top[2], 0.6, 2));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, legs[0], legs[1], legs[2], 0.4, 3));
            return new MacroscopIndex(true) { Pattern = person };
        }

        // The quick search index: a channel's builder takes the people it is given into the shared SASH structure on
        // its own thread and hands back each one's place in it; a search for a like-dressed person finds the person in
        // the red top and blue trousers, not the one in the green top and grey trousers.
        [Fact]
        public void ChannelIndexFindsTheLikeDressedPerson()
        {
            SearchIndexFacade.Initialize(new QuickIndexingParams<MacroscopIndex>
            {
                UniqueStructure = true,
                Comparer = new DrawableObjectComparer(),
                StructureType = IndexateStructureType.Sash
            });
            Guid channel = Guid.NewGuid();
            IObjectIndexQueue builder = SearchIndexFacade.GetIndexBuilder(channel);
            Guid red = Guid.NewGuid(), green = Guid.NewGuid();
            builder.PushObject(Person(new double[] { 200, 30, 30 }, new double[] { 20, 30, 180 }), red, DateTime.UtcNow, channel);
            builder.PushObject(Person(new double[] { 30, 200, 30 }, new double[] { 128, 128, 128 }), green, DateTime.UtcNow, channel);

            var places = new Dictionary<Guid, List<int>>();
            var clock = Stopwatch.StartNew();
            while (places.Count < 2 && clock.ElapsedMilliseconds < 5000)
            {
                List<int> indexes = null;
                Guid id = Guid.Empty, from = Guid.Empty;
                DateTime time = DateTime.MinValue;
                if (builder.TryGetIndexes(ref indexes, ref id, ref time, ref from))
                    places[id] = indexes;
                else
                    System.Threading.Thread.Sleep(20);
            }
            Assert.Equal(2, places.Count);

            List<int> found = SearchIndexFacade.GetIndexSearcher().FindSimilarObjectsIndexes(
                Person(new double[] { 190, 40, 35 }, new double[] { 25, 35, 170 }), new List<Guid> { channel });
            Assert.Contains(places[red][0], found);
            Assert.DoesNotContain(places[green][0], found);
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
                // The search structure is one for all channels (InterfacesProvider): persons other tests stored stay in it.
                var green = Person(new double[] { 40, 250, 40 }, new double[] { 128, 128, 128 });
                int greenBefore = SearchIndexFacade.GetIndexSearcher().FindSimilarObjectsIndexes(green, new List<Guid> { chDef.Id }).Count;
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
                Assert.Equal(greenBefore, SearchIndexFacade.GetIndexSearcher().FindSimilarObjectsIndexes(green, new List<Guid> { chDef.Id }).Count);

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
