using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.MultiChanneling;
using Basic.Exceptions;
using Basic.Queues;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // MultiChannelDevice and its manager: one device per stream key, opening and closing its channels over one
    // connection, with a device whose connection hooks stand in for the camera.
    [Collection("LogFacade.LogManager")]
    public class MultiChannelDeviceTests
    {
        // A device serving several channels over one connection (its connection hooks stand in for the camera).
        public class LoopbackMultiChannelDevice : MultiChannelDevice
        {
            public readonly System.Collections.Generic.List<string> Log = new System.Collections.Generic.List<string>();
            public readonly AutoResetEvent Stopped = new AutoResetEvent(false);

            protected override void OnInitialize() { lock (Log) Log.Add("init " + ConParams.Address); }
            protected override void OnConnectChannel(ChannelConfig channel) { lock (Log) Log.Add("connect " + channel.Index + " " + channel.ConnectionParameters.Login); }
            protected override void OnDisconnectChannel(ChannelConfig channel) { lock (Log) Log.Add("disconnect " + channel.Index); }
            protected override void OnStopped() { lock (Log) Log.Add("stopped"); Stopped.Set(); }
            public bool Holds(int index) { lock (syncRoot) return channels.Exists(c => c.Index == index); }
        }

        [Fact]
        public void MultiChannelDeviceOpensEachChannelOnceOverOneConnectionAndStopsAfterTheLast()
        {
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:8000", 1, Guid.Empty, true, false, false, false,
                "admin", "pass", false, false, false, false,
                new System.Collections.Generic.Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var subParams = new SubStreamParameters(StreamTypes.Main);
            var key = new StreamKey(conParams.Id, StreamTypes.Main);

            var device = MultiChannelDeviceManager<LoopbackMultiChannelDevice>.GetDevice(key);
            Assert.Same(device, MultiChannelDeviceManager<LoopbackMultiChannelDevice>.GetDevice(key));

            var first = device.OpenChannel(1, conParams, subParams);
            Assert.True(SpinWait.SpinUntil(() => device.Holds(1), 5000));
            Assert.Same(conParams, first.ConnectionParameters);
            Assert.Same(first, device.OpenChannel(1, conParams, subParams));
            device.OpenChannel(2, conParams, subParams);
            Assert.True(SpinWait.SpinUntil(() => device.Holds(2), 5000));

            device.CloseChannel(1);
            device.CloseChannel(2);
            Assert.True(device.Stopped.WaitOne(5000));
            lock (device.Log)
            {
                Assert.Equal(new[] { "init 127.0.0.1:8000", "connect 1 admin", "connect 2 admin", "disconnect 1", "disconnect 2", "stopped" }, device.Log);
            }
        }
    }
}
