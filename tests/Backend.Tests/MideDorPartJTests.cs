using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the streams log through the host's camera log manager
    public class MideDorPartJTests
    {
        // The camera server creates a device's stream from the type its plug-in registers, with the connection and
        // sub-stream parameters.
        private static CameraStreamBase CreateStream(string typeName)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-j-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:80", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            return (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams, new SubStreamParameters(StreamTypes.Main));
        }

        [Fact]
        public void TemperatureMatrixAnalystSendsFiveByFiveGridsOfTemperaturesBetween34And39Degrees()
        {
            var stream = CreateStream("MideDor.TemperatureMatrixAnalyst");
            var grids = new List<TemperatureMeasurementDeviceEvent>();
            stream.EventReceived += (sender, e) =>
            {
                var grid = e.Event as TemperatureMeasurementDeviceEvent;
                if (grid != null)
                    lock (grids) grids.Add(grid);
            };
            try
            {
                stream.StartSessionInternal();
                // One grid each 100 ms.
                var deadline = DateTime.UtcNow.AddSeconds(4);
                while (DateTime.UtcNow < deadline)
                {
                    lock (grids)
                        if (grids.Count >= 3)
                            break;
                    Thread.Sleep(50);
                }
            }
            finally
            {
                stream.Dispose();
            }

            lock (grids)
            {
                Assert.True(grids.Count >= 3);
                // Each grid is a new array, so one already sent is never changed by the next.
                Assert.NotSame(grids[0].Temperatures, grids[1].Temperatures);
                foreach (var grid in grids)
                {
                    Assert.Equal(5, grid.Temperatures.GetLength(0));
                    Assert.Equal(5, grid.Temperatures.GetLength(1));
                    foreach (float t in grid.Temperatures)
                        Assert.InRange(t, 34.0f, 38.9f + 0.0001f);
                }
            }
        }
    }
}
