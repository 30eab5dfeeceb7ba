using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Andromeda;
using GUISDK;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // 059's Andromeda plug-in, loaded by the server's plug-in host from the server's library, and its scenario action
    // (its plug-in's registration waits on the plug-in host's RegisterExternalAction): run for an event, it sends the
    // alarm receiver of its settings (on this computer) its Contact ID line, ended by byte 20, and takes the receiver's
    // answer.
    public class AndromedaActionTests
    {
        [Fact]
        public void TheActionSendsItsContactIdLineToTheReceiverOfItsSettings()
        {
            var receiver = new TcpListener(IPAddress.Loopback, 0);
            receiver.Start();
            try
            {
                var received = Task.Run(() =>
                {
                    using (var client = receiver.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var line = new StringBuilder();
                        int b;
                        while ((b = stream.ReadByte()) != 20 && b != -1)
                            line.Append((char)b);
                        stream.Write(new byte[] { 6 }, 0, 1);
                        return line.ToString();
                    }
                });

                var action = new AndromedaExternalAction();
                action.Settings.Port = ((IPEndPoint)receiver.LocalEndpoint).Port;
                action.Settings.AccountCodes = 42;
                action.Settings.GroupNumber = 3;
                action.Settings.ZoneCodes = 7;
                action.Run(new ServerStartedEvent());

                // Account padded to four digits, event code, group to two, zone to three.
                Assert.True(received.Wait(60000));
                Assert.Equal("5011 180042E30603007", received.Result);
            }
            finally
            {
                receiver.Stop();
            }
        }

        // 059's Andromeda plug-in is loaded by the server's plug-in host from the server's library and registers its
        // scenario action there, where the server's scenarios find it.
        [Fact]
        public void TheAndromedaPluginRegistersItsActionWithTheServersPluginHost()
        {
            var actions = PluginFactory.GetDeviceRegistry().ExternalActionTypes;
            Assert.Equal(typeof(Andromeda.AndromedaExternalAction), actions[typeof(Andromeda.AndromedaExternalAction).GUID]);
        }
    }
}
