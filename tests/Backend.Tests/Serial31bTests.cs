using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The tracker's channel events as they reach a client: the info channel's executor (CommandRequestExecutor)
    /// reads the server's streamed answer, one BinarySerializer object after another, through the safe binder.
    /// </summary>
    public class Serial31bTests
    {
        /// <summary>
        /// A stand-in server on 127.0.0.1: takes one POST (answering an Expect: 100-continue) and answers the
        /// bytes given, then closes.
        /// </summary>
        private static Task Serve(TcpListener listener, byte[] answer)
        {
            return Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    client.ReceiveTimeout = 10000;
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        int b = stream.ReadByte();
                        if (b < 0) return;
                        head.Append((char)b);
                    }
                    var headers = head.ToString().ToLowerInvariant();
                    if (headers.Contains("expect: 100-continue"))
                    {
                        var go = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        stream.Write(go, 0, go.Length);
                    }
                    int at = headers.IndexOf("content-length:", StringComparison.Ordinal);
                    int length = at < 0 ? 0 : int.Parse(headers.Substring(at + 15, headers.IndexOf('\r', at) - at - 15).Trim());
                    var body = new byte[length];
                    for (int read = 0; read < length;)
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n <= 0) return;
                        read += n;
                    }
                    var status = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nConnection: close\r\n\r\n");
                    stream.Write(status, 0, status.Length);
                    stream.Write(answer, 0, answer.Length);
                }
            });
        }

        /// <summary>One frame's group (id 1) with its object at (x, y), 4000 units wide and high.</summary>
        private static RecogResult Frame(long time, ushort y, bool lost)
        {
            var result = new RecogResult(0, time);
            var group = new GroupDescriptionEx(new GroupDescription { id = 1, blobCount = 1, flags = lost ? 1 : 0 }, time);
            var blob = new Blob { ID = time, x = 30000, y = y, w = 4000, h = 4000, time = time };
            group.AddObject(new BlobEx(ref blob));
            result.AddGroup(group);
            return result;
        }

        // The tracker's event processor (as NativeTracker runs it on a server channel) follows an object walking down
        // into the alert zone (the lower half) and closes its track; its track events, carried as channel events,
        // reach the client's info channel with their places.
        [Fact]
        public void TrackerTrackEventsReachTheInfoChannelClient()
        {
            var alert = new AlertSettings(AlertType.AlertOnEnterForZone) { Name = "lower half" };
            alert.Points = new List<System.Windows.Point> { new System.Windows.Point(0, 0.5), new System.Windows.Point(1, 0.5), new System.Windows.Point(1, 1), new System.Windows.Point(0, 1) };
            var settings = new ChannelSettings();
            settings.Alerts.Add(alert);
            var channelId = Guid.NewGuid();
            var raised = new List<RawEvent>();
            var processor = new TrackProcessor(settings, channelId, null);
            processor.GenerateEvent += (e, alarm) => raised.Add(e);
            processor.UpdateSettings(settings);
            long time = DateTime.UtcNow.ToFileTimeUtc();
            ushort[] places = { 5000, 15000, 40000, 50000 };
            for (int i = 0; i < places.Length; i++)
                processor.Process(Frame(time + i * 2000000, places[i], false));
            processor.Process(Frame(time + places.Length * 2000000, 52000, true));

            var update = raised.OfType<TrackResolveEvent>().Last();
            var closed = raised.OfType<SmoothTrackEvent>().Single();
            Assert.Contains(raised, e => e is TrackAlertEvent);
            Assert.NotEmpty(update.Track.AlertsList); // the zone's alert processor keeps its record on the track
            var answer = new MemoryStream();
            // The server's side of the answer: each channel event is one BinarySerializer object.
            BinarySerializer.Serialize(answer, CoreEvent.CreateChannelEvent(channelId, update, null, EventCategories.None));
            BinarySerializer.Serialize(answer, CoreEvent.CreateChannelEvent(channelId, closed, null, EventCategories.None));
            BinarySerializer.Serialize(answer, CoreEvent.CreateChannelEvent(channelId,
                new TrackResolveExEvent { LastBlob = update.Track.LastBlob, Track = update.Track, IsGoodSize = true }, null, EventCategories.None));

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var served = Serve(listener, answer.ToArray());
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                using (var executor = new CommandRequestExecutor(new InfoChannelRequest("http://127.0.0.1:" + port, null, true)))
                {
                    var first = (CoreEvent)executor.ReadPacket();
                    var track = ((TrackResolveEvent)first.RawEvent).Track;
                    Assert.Equal(channelId, first.ChannelId);
                    Assert.Equal(update.TrackGuid, track.Guid);
                    // The event holds the server's track itself, closed by now with its last place.
                    Assert.Equal(new[] { 5000, 15000, 40000, 50000, 52000 }, track.TrackList.Select(b => (int)b.Blob.y));
                    Assert.Equal(52000, track.LastBlob.AllObjects.Single().Blob.y);

                    var second = (SmoothTrackEvent)((CoreEvent)executor.ReadPacket()).RawEvent;
                    Assert.Equal(closed.ID, second.ID);
                    Assert.True(second.Accepted == closed.Accepted);
                    Assert.Equal(new[] { 5000, 15000, 40000, 50000, 52000 }, second.Track.Select(b => (int)b.Blob.y));
                    Assert.Equal(time + 4 * 2000000, second.Track[4].Blob.time);

                    var third = (TrackResolveExEvent)((CoreEvent)executor.ReadPacket()).RawEvent;
                    Assert.True(third.IsGoodSize);
                    Assert.Equal(30000, third.LastBlob.AllObjects.Single().Blob.x);
                    Assert.Equal(5, third.Track.TrackList.Count);
                }
                Assert.True(served.Wait(10000), "the stand-in server did not end");
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
