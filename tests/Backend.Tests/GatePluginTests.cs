using System;
using System.Net;
using System.Net.Sockets;
using AutoVPRSPlugin;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using GatePlugin;
using Xunit;

namespace Backend.Tests
{
    // The gate plug-in (039), loaded by the server's PluginFactory, registers its internal scenario action; run with a
    // recognized plate, the action sends the plate's packet (region left off) to the gate controller, a listener on
    // 127.0.0.1.
    public class GatePluginTests
    {
        [Fact]
        public void GateActionSendsTheRecognizedPlateWithoutRegionToTheGateController()
        {
            var type = PluginFactory.GetDeviceRegistry().InternalActionTypes[new Guid("1A143497-146D-4FE9-B222-44EAC53486B7")];
            var action = (GateSendPlateInternalAction)Activator.CreateInstance(type);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                action.GateSettings.ControllerAddress = "127.0.0.1";
                action.GateSettings.ControllerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
                action.GateSettings.IsPlateRegionEnabled = false;
                var plate = new PlateRecognizedEvent("A123BC77", "RU_N01_a000aa00", DateTime.Now, 0, 0, 10, 10, 0, 1, -1);
                action.Run(CoreEvent.CreateSystemEvent(plate, null));

                using (var client = listener.AcceptTcpClient())
                {
                    var packet = new byte[9];
                    int read = 0, n;
                    while ((n = client.GetStream().Read(packet, read, packet.Length - read)) > 0)
                        read += n;
                    Assert.Equal(8, read);
                    Assert.Equal(LicensePlateEncoder.EncodeFullPlate("A123BC", -1), new ArraySegment<byte>(packet, 0, 8));
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
