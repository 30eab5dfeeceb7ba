/*
 * Base for device discovery over UDP multicast: OpenSocket joins the group 234.5.6.7. Each
 * received datagram is decoded as ASCII and matched against the subclass's discovery pattern. A
 * match gives a DeviceInfo built from the sender's IP, the subclass's device name and the matched
 * text; anything else gives null. GetProbeBytes returns null and OnBytesSent does nothing.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.DeviceData;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace CameraStreaming
{
    public abstract class MulticastDiscoveryBase : StreamHelpers.DiscoveryClientBase
    {
        [System.Runtime.CompilerServices.SpecialName]
        protected abstract Regex GetDiscoveryPattern();

        [System.Runtime.CompilerServices.SpecialName]
        protected abstract string GetDeviceName();

        protected override void OpenSocket()
        {
            HAYlsLcmrlP = StreamHelpers.o04OQPPrJeplDLFss3yD.hTsPrdLjIQg(string.Empty, 30003, false, true, false, true);
            HAYlsLcmrlP.JoinMulticastGroup(IPAddress.Parse("234.5.6.7"));
        }

        protected override DeviceEvents.DeviceInfo ParseResponse(IPEndPoint endPoint, byte[] data)
        {
            // ASCII decoding turns any byte above 127 into '?', so the pattern is matched against
            // that replaced text.
            var text = Encoding.ASCII.GetString(data);
            var match = GetDiscoveryPattern().Match(text);
            if (match.Success)
            {
                var deviceInfo = new DeviceEvents.DeviceInfo();
                // The IP comes from the sender's endpoint, not from the payload.
                deviceInfo.celJHU7nXtX(endPoint.Address.ToString());
                deviceInfo.Cg9JHcPvm8U(GetDeviceName());
                // The whole match is stored, not a named group.
                deviceInfo.x42JHyM8sMr(match.Value);
                return deviceInfo;
            }

            return null;
        }

        protected override byte[] GetProbeBytes()
        {
            return null;
        }

        protected override void OnBytesSent(byte[] bytes)
        {
            return;
        }
    }
}
