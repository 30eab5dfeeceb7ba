/*
 * Base for camera streams read over a plain TCP socket with a hand-built HTTP GET request.
 * OpenStream reconnects through OpenTcpConnection, sends the request with Basic authorization and
 * leaves CameraStream for the subclass's PlaybackLoop to read. ClearSources closes the stream and
 * the client. Subclasses must set host, port and Path2 before OpenStream runs.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading;

using Gardalor;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;

using Basic.Utils.Extensions;
using Basic.Utils.Network;
using Basic.Device.CameraService;
using MideDor.DevCon.Trendnet.Basic.VideoStream;
using GardalorCommon = Gardalor.Common;

namespace MideDor.DevCon.Trendnet.Basic.PhysicalDevices
{
    public abstract class TcpStreamBase : FrameProviderBase3
    {
        protected System.Net.Sockets.TcpClient CameraClient;
        protected System.Net.Sockets.NetworkStream CameraStream;
        protected Int32 ReadTimeoutMs;

        public TcpStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            // Reads wait 15000 ms, or 45000 ms when IsNarrow is set.
            ReadTimeoutMs = 15000;
            if (base.IsNarrow)
            {
                ReadTimeoutMs *= 3;
            }
        }

        protected override Boolean OpenStream(System.Threading.CancellationToken token)
        {
            // A failed connect is only logged there, so CameraClient may be null afterwards and
            // the request is then reported as not sent.
            OpenTcpConnection();
            if (CameraClient == null)
            {
                return false;
            }

            // Path2 and host must already be set. The credentials are encoded for the Basic
            // header, and the request ends with an empty line so the header block is complete.
            String request = String.Format("GET {0} HTTP/1.1\r\nHost: {1}\r\nAccept: */*\r\nUser-Agent: {2}\r\nConnection: Keep-Alive\r\nAuthorization: Basic {3}\r\n\r\n",
                Path2, host, ClientInfo.UserAgent,
                BasicAuthEncoder.EncodeBasic(Credentials2.UserName, Credentials2.Password));

            Byte[] getBytes = Encoding.ASCII.GetBytes(request);
            CameraStream = CameraClient.GetStream();
            // Both timeouts are set before the write, so the subclass's later reads fail after
            // ReadTimeoutMs instead of blocking indefinitely.
            CameraClient.ReceiveTimeout = ReadTimeoutMs;
            CameraStream.ReadTimeout = ReadTimeoutMs;
            CameraStream.Write(getBytes, 0, getBytes.Length);

            // This logs ContentBase, the full URL, not the raw request text.
            Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);
            return true;
        }

        private void OpenTcpConnection()
        {
            // Открыть TCP-соединение
            try
            {
                // Closing any earlier client first lets OpenStream run again to reconnect without
                // leaving the old socket open.
                if (CameraClient != null)
                {
                    CameraClient.Close();
                    CameraClient = null;
                }
                CameraClient = SocketFactory.CreateClient(base.conParams.IsNarrow, base.conParams.IsIpv6Enabled);
                CameraClient.Connect(host, port);
            }
            catch (Exception ex)
            {
                // On any failure, including a throw from Connect, the half-made client is closed
                // and set to null. That null is how OpenStream learns that the connect failed.
                if (CameraClient != null)
                {
                    CameraClient.Close();
                    CameraClient = null;
                }
                Logger.Log(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
            }
        }

        protected override void ClearSources()
        {
            // Закрыть NetworkStream.
            if (CameraStream != null)
            {
                // The stream is closed before the client, and both are set to null, so calling
                // this a second time does nothing.
                CameraStream.Close();
                CameraStream = null;
            }

            // Закрыть TCP-соединение
            if (CameraClient != null)
            {
                CameraClient.Close();
                CameraClient = null;
            }
        }
    }
}
