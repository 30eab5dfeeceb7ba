/*
 * Opens a camera stream in two provider variants that work the same way. Each works out the camera
 * IP, picks a path from the requested stream type, asks the camera over HTTP for its RTSP port,
 * and builds ContentBase from those three parts before handing over to base.OpenStream. The H.264
 * provider uses separate paths for the main and extra streams and turns keep-alive on. The JPEG
 * provider uses one path for both streams.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Net.Sockets;
using Gardalor;
using System.Threading;
using Gardalor.IpDevices.PTZ;
using System.Windows;
using System.Timers;
using System.Net.NetworkInformation;


namespace MideDor
{
    public class H264FrameProvider5 : RtspFrameProvider
    {
        public H264FrameProvider5(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            StreamOptions4.UseKeepAlive = true;
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // The ipAddress part is taken from conParams.Address, and the whole address is the fallback
            // when no ipAddress part can be split out.
            ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);

            if (subParams.StreamType == Gardalor.StreamTypes.Extra)
                auxiliaryText = GetAuxStreamUri();
            else if (subParams.StreamType == Gardalor.StreamTypes.Main)
                auxiliaryText = GetMainStreamUri();

            // A stream type other than Aux or Main leaves auxiliaryText empty, so the method stops here
            // and no connection is attempted.
            if (String.IsNullOrEmpty(auxiliaryText)) return false;

            // Built from the IP alone, the port set by getPorts and the path. A reply of Port=554
            // on a main-stream request gives a ContentBase ending in :554/h264_2.
            ContentBase = String.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

            return base.OpenStream(cancellationToken);
        }

        protected string GetAuxStreamUri()
        {
            // getPorts runs before the path is returned, so port is already filled when OpenStream
            // builds ContentBase.
            getPorts();
            return "/h264";
        }

        protected string GetMainStreamUri()
        {
            getPorts();
            return "/h264_2";
        }

        /// <summary>
        /// Asks the camera for its RTSP port on every stream request and stores it in port for the
        /// address built in RetrieveStreams.
        /// </summary>
        void getPorts()
        {
            // The query uses conParams.Address in full, which can still carry a port, unlike
            // ipAddress, which ContentBase uses.
            var response = CameraHttpClient3
                .SendRequest(credentials, string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", conParams.Address));

            Logger.Log("Определение параметров." + Environment.NewLine +
                          "Запрос: " + string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", conParams.Address) + Environment.NewLine +
                          "Ответ: " + response);

            // The text after the equals sign of the Port field is parsed. Int32.Parse throws when
            // it is not a whole number, so OpenStream ends with an exception instead of returning
            // false.
            port = Int32.Parse(TextParser.GetFieldValue(response, "Port", new[] { '=' }, new char[0]));
        }
    }

    public class JpegFrameProvider : RtspFrameProvider
    {
        public JpegFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);

            if (subParams.StreamType == Gardalor.StreamTypes.Extra)
                auxiliaryText = GetAuxStreamUri();
            else if (subParams.StreamType == Gardalor.StreamTypes.Main)
                auxiliaryText = GetMainStreamUri();

            if (String.IsNullOrEmpty(auxiliaryText)) return false;

            ContentBase = String.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);

            return base.OpenStream(cancellationToken);
        }

        protected string GetAuxStreamUri()
        {
            getPorts();
            return "/jpeg";
        }

        protected string GetMainStreamUri()
        {
            getPorts();
            // Main and extra streams both map to /jpeg, so the stream type only decides whether a
            // connection is attempted.
            return "/jpeg";
        }

        void getPorts()
        {
            var response = CameraHttpClient3
                .SendRequest(credentials, string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", conParams.Address));

            Logger.Log("Определение параметров." + Environment.NewLine +
                          "Запрос: " + string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", conParams.Address) + Environment.NewLine +
                          "Ответ: " + response);

            // Runs again on every OpenStream, so a reconnect picks up a changed port.
            port = Int32.Parse(TextParser.GetFieldValue(response, "Port", new[] { '=' }, new char[0]));
        }
    }
}
