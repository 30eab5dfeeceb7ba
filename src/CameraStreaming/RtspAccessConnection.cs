/*
 * Opens an RTSP-over-HTTP connection whose access path is read from the device before the base
 * class opens the stream. OpenStream fills Host and Port from the configured address, then asks
 * GetRtspAccessPath for the path, which may also replace Port. Only after that does it build
 * RequestUrl and delegate to the base OpenStream.
 */
namespace CameraStreaming
{
    using Gardalor;
    using Gardalor.Exceptions;
    using Gardalor.RealTimeFrameProviding;
    using Basic.Utils.Network;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using MideDor.DevCon.Vivotek;
    using MideDor.DevCon;

    public class RtspAccessConnection : HttpRtspConnectionBase
    {
        public RtspAccessConnection(ConnectionParameters parameters, 
            SubStreamParameters currentSubStream) : base(parameters, currentSubStream) { }

        protected override bool OpenStream(
            System.Threading.CancellationToken taskCancellationToken)
        {
            Host = StreamHelpers.NetworkAddressHelper.GetAddressPart(DeviceSettings.Address, AddressPart.Ip, DeviceSettings.Address);
            Port = int.Parse(StreamHelpers.NetworkAddressHelper.GetAddressPart(DeviceSettings.Address, AddressPart.Port, "80"));
            string str = GetRtspAccessPath();
            // If the device gives no access name there is no stream, which is reported as false
            // rather than as an exception.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            AccessPath = str;
            // Port is read after GetRtspAccessPath has run, so an RTSPPort reported by the device
            // takes precedence over the port in the address.
            RequestUrl = string.Format("http://{0}:{1}{2}", Host, Port, AccessPath);
            return base.OpenStream(taskCancellationToken);
        }

        protected override string GetRtspAccessPath()
        {
            string item = null;
            string str2 = string.Format("http://{0}{1}", DeviceSettings.Address, "/cgi-bin/sysinfo.cgi");
            // The CGI response is read as name/value pairs, and only RTSPAccessName and RTSPPort
            // are used from it.
            Dictionary<string, string> dictionary = StreamHelpers.HttpHelper2.GetParameters(Credential, str2);
            StreamHelpers.Logger.Info("Definition of parameters." + Environment.NewLine + "Request: " + str2 + Environment.NewLine + "Answer: " + dictionary.Count);
            string accessName;
            if (dictionary.TryGetValue("RTSPAccessName", out accessName) && !string.IsNullOrEmpty(accessName))
            {
                // For example, RTSPAccessName=live.sdp yields the path /live.sdp.
                item = string.Format("/{0}", accessName);
            }
            else
            {
                return string.Empty;
            }
            string rtspPort;
            if (dictionary.TryGetValue("RTSPPort", out rtspPort) && !string.IsNullOrEmpty(rtspPort))
            {
                // int.Parse throws on a non-numeric RTSPPort.
                Port = int.Parse(rtspPort);
            }
            return item;
        }

        protected override string GetPlaybackPath()
        {
            return null;
        }

        public static void ValidateParameters(
            ConnectionParameters parameters, SubStreamParameters currentSubStream)
        {
            // The results are discarded; the method only raises whatever exceptions these calls
            // throw, such as int.Parse failing on a non-numeric port.
            new NetworkCredential(parameters.Login, parameters.Password);
            string ipAddress = StreamHelpers.NetworkAddressHelper.GetAddressPart(parameters.Address, AddressPart.Ip, parameters.Address);
            int.Parse(StreamHelpers.NetworkAddressHelper.GetAddressPart(parameters.Address, AddressPart.Port, "80"));
        }

    }
}
