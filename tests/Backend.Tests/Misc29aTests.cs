using System;
using Xunit;

namespace Backend.Tests
{
    // 006_MideDor one-gap files, part misc29a (issues 29-31, session 29): the files that came in, against a stand-in
    // camera on 127.0.0.1.
    public class Misc29aTests
    {
        [Fact]
        public void ChannelIdControllerTakesThePtzChannelFromTheChannelIdElement()
        {
            // The camera's PTZ channel answer: the channel's own id comes first, the ChannelID the PTZ URLs use after it.
            const string answer = "<PTZChannel xmlns=\"http://www.std-cgi.com/ver20/XMLSchema\"><id>1</id>" +
                                  "<ChannelID>3</ChannelID></PTZChannel>";
            using (var camera = new DevAF3Tests.HttpCamera(line => line.StartsWith("GET /ISAPI/PTZCtrl/channels/1 ") ? answer : "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"))
            {
                // ChannelIdController is internal to the library: reached through its type.
                Type type = typeof(CgiWebClient).Assembly.GetType("ChannelIdController", true);
                object controller = Activator.CreateInstance(type, camera.Connection(), null);

                object channel = type.GetMethod("GetPtzChannel").Invoke(controller, new object[] { "/ISAPI/PTZCtrl/channels/1" });

                string[] requests;
                lock (camera.Requests) requests = camera.Requests.ToArray();
                Assert.True("3".Equals(channel), "channel " + channel + "; requests: " + string.Join(" | ", requests));
                Assert.Single(requests);
                Assert.StartsWith("GET /ISAPI/PTZCtrl/channels/1 HTTP/1.1", requests[0]);
            }
        }
    }
}
