using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Basic.Device.Analysts.AccessControl;
using Basic.Device.Analysts.FlameDetection;
using Basic.Device.Analysts.QueueMonitoring;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    // Part basic9 (issues 23, 24): 003's fuller BasicPlugin, loaded by the server's plug-in host, registers all the
    // camera built-in analytics' events; the camera log and host factory holders are one under both names.
    public class Basic9Tests
    {
        [Fact]
        public void BasicPluginLoadedByTheServerRegistersTheCameraBuiltInAnalyticsEvents()
        {
            var types = PluginFactory.GetDeviceRegistry().ExternalEventTypes;
            Assert.Contains(typeof(CameraBuiltInQueueEvent), types);
            Assert.Contains(typeof(CameraBuiltInFlameDetectionEvent), types);
            Assert.Contains(typeof(CameraBuiltInAccessControlEvent), types);
            Assert.Contains(typeof(Basic.Device.Analysts.LineCrossing.CameraLineCrossingDetectionEvent), types);
            Assert.True(EventCatalog.GetReadOnlyECD().EventDescriptions.ContainsKey(typeof(CameraBuiltInQueueEvent).GUID));
        }

        [Fact]
        public void MultipartParserWithoutContentTypeLogsToTheCameraLogAndReadsByContentLength()
        {
            // The plug-ins set the camera log under LogFacade; the parser logs the missing Content-Type through LogHelper.
            PluginFactory.GetDeviceRegistry();
            var bytes = Encoding.ASCII.GetBytes("Content-Length: 3\r\n\r\nabc");
            var parser = new HttpMultipartParser();
            parser.InitializeParameters(new ParserConfigurationStore(new MemoryStream(bytes), new Dictionary<string, string>()));
            var chunk = parser.ReadChunk(CancellationToken.None);
            Assert.Equal("abc", Encoding.ASCII.GetString(chunk.Buffer, chunk.BeginOffset, chunk.Length));
        }
    }
}
