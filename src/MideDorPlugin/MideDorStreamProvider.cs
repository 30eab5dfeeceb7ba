/*
 * Connects a camera stream by first asking the device over HTTP for a data port, then handing off
 * to the base provider's connect. Connect derives the host, a default port and a channel bit mask
 * from the connection parameters. It then replaces the port with the one read from the device's
 * play.xml reply and returns false when none is found.
 */
using System;


using System.Linq;



using Gardalor.RealTimeFrameProviding;

using System.Threading;

using System.Net;

using Basic.Utils.Network;

using Basic.Extensions;



namespace MideDorPlugin
{
    public class MideDorStreamProvider : StreamProviderBase7
    {
        public MideDorStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {

        }

        protected override bool Connect(CancellationToken b)
        {
            // The whole address is used as the host when no separate address part is found, and
            // port 80 when none is given.
            host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
            port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

            // The mask sets one bit per channel, so channel 3 gives 2^3 = 8, while single-channel
            // servers use bit 1.
            if (conParams.IsMultiChannelServer)
                channelMask = (byte)Math.Pow(2, double.Parse(conParams.ChannelNum.ToString()));
            else
                channelMask = 1;


            // This runs after host and port are set, and its value overwrites port before
            // base.Connect is called.
            var dataPort = GetDataPort();
            if (!string.IsNullOrEmpty(dataPort))
            {
                port = int.Parse(dataPort);
            }
            else return false;


            return base.Connect(b);
        }

        private string GetDataPort()
        {
            try
            {
                // The tick count makes each query URL differ between calls.
                string query = string.Format("http://{0}/play.xml?action=get&random_port={1}", conParams.Address, Environment.TickCount);
                var text = CameraHttpClient3.GetLines(Credentials2, query);
                Logger.Log("Определеление порта данных: " + Environment.NewLine +
                    "Запрос: " + query + Environment.NewLine + "Ответ: " + String.Join("\n", text));

                // Only the first line containing "port" is used, and its value is the text between
                // '>' and '<'.
                foreach (string l in text)
                {
                    if (l.Contains("port"))
                    {
                        return TextParser.GetFieldValue(l, "port", new char[] { '>' }, new char[] { '<' });
                    }
                }
                return null;
            }catch(Exception ex)
            {
                Logger.Log(ex.Message);
                return null;
            }
           
        }

        public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
        {
            NetworkCredential cred = new NetworkCredential(conParams.Login, conParams.Password);

            // Host and port are parsed the same way as in Connect, with the port defaulting to 80.
            var hostName = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Address, conParams.Address);
            var cameraPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));


        }
    }
}
