using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")]
    public class UdpClientExtensionsTests
    {
        [Fact]
        public void UdpDatagramSentFromAnOffsetArrivesWhole()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                receiver.Client.ReceiveTimeout = 3000;
                sender.Connect((IPEndPoint)receiver.Client.LocalEndPoint);
                sender.SendDatagram(new byte[] { 9, 9, 1, 2, 3, 4 }, 2, 4);

                var buffer = new byte[64];
                int count = receiver.ReceiveBytes(buffer);

                Assert.Equal(new byte[] { 1, 2, 3, 4 }, buffer.Take(count).ToArray());
            }
        }
    }
}
