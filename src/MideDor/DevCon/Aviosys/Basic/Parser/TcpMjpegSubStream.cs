/*
 * Streams MJPEG over a raw TCP socket. OpenStream connects to ipAddress and port, which subclasses
 * set beforehand, and writes a single GET request that carries a Basic authorization token.
 * PlaybackLoop reads the reply from networkStream, cuts it at the start marker, and pushes each
 * piece that begins with those bytes as a RawMJPEGFrame. OpenStream must run before PlaybackLoop,
 * because it creates the socket and the stream they share. ClearSources closes the socket.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;

namespace MideDor.DevCon.Aviosys.Basic.Parser
{
    public abstract class TcpMjpegSubStream : LegacyFrameProvider
    {
        protected TcpClient socket;
        protected Stream networkStream;
        protected int pendingFrameCount;

        public TcpMjpegSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        /// <summary>
        /// Subclass hooks. The request built in OpenStream does not use either of them.
        /// </summary>
        protected abstract string GetAccessCode();

        protected abstract string GetStreamPath();

        protected override bool OpenStream(CancellationToken token)
        {
            // Every open gets a new sessionId and restarts startTicks at zero, so frames after a
            // reconnect belong to a new stream.
            sessionId = Guid.NewGuid();
            startTicks = 0;
            // A socket left over from an earlier open is closed before a new one replaces it, so a
            // reconnect does not keep the old connection open.
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
            socket = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
            socket.Connect(ipAddress, port);
            networkStream = socket.GetStream();
            // No reply is read here. PlaybackLoop consumes every byte that follows the request.
            string request = String.Format("GET /cgi-bin/Stream?Video Authorization: Basic {0}?webcamPWD=UserCookie00000\r\n\r\n", AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password));
            byte[] requestBytes = Encoding.ASCII.GetBytes(request);
            networkStream.Write(requestBytes, 0, requestBytes.Length);
            return true;
        }

        protected override void ClearSources()
        {
            if (socket != null)
            {
                socket.Close();
                socket = null;
            }
        }

        protected override void PlaybackLoop(CancellationToken token)
        {
            byte[] startMarker = new byte[] { 255, 216 };
            // One array serves as both the start marker and the end marker for the reader.
            CameraStreaming.MarkerDelimitedStreamReader parser = new CameraStreaming.MarkerDelimitedStreamReader(networkStream, startMarker, startMarker, MideDor.DevCon.CNB.Basic.Parser.IncomingBorder.First);
            while (true)
            {
                byte[] frame = parser.ReadBetweenMarkers();
                // A null or empty read is treated as a lost stream and ends the loop with a
                // SubStreamException.
                if (frame == null || frame.Length == 0)
                {
                    throw new SubStreamException("Aviosys9060_Mjpeg_SubStream. Парсер возвратил пустой массив.");
                }
                ProcessFrame(frame);
            }
        }

        private void ProcessFrame(byte[] b)
        {
            if (b == null || b.Length == 0)
            {
                return;
            }
            // Pieces that do not begin with 255 and 216 are ignored. The length check above keeps
            // the read of b[0] in range.
            if (b[0] == 255 && b[1] == 216)
            {
                var rawMJPEGFrame = new RawMJPEGFrame();
                LegacyFrameProvider.StampFrame(rawMJPEGFrame);
                rawMJPEGFrame.UndecodedRefData = memoryManager.CreateReferencedBytesFrom(b);
                PushFrame(rawMJPEGFrame);
            }
        }
    }
}
