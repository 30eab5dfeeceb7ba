/*
 * Uploads live audio to a camera as the body of one long HTTP PUT. OpenStream opens a TCP
 * connection and writes only the request header, leaving the stream open. Sound frames pushed in
 * through PushSoundFrame collect in an AudioBuffer, and PlaybackLoop drains it in chunks onto that
 * same stream until cancellation. OpenStream must therefore run before PlaybackLoop, since it is
 * what assigns uploadStream, and ClearSources closes the connection afterwards.
 */
using System;
using System.Text;
using Gardalor.Configuration;
using System.IO;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using Gardalor.Frames.Sound;

namespace PlugIn {
    class AudioUploadProvider : CameraStreamBase {

        private Stream uploadStream;
        private readonly AudioBuffer audioBuffer;
        private TcpClient tcpClient;

        public AudioUploadProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams) {
            // Incoming frames are buffered here and sent in chunks by PlaybackLoop.
            audioBuffer = new AudioBuffer(240, 1000);
        }

        protected override void PushSoundFrame(RawSoundFrame rawSoundFrame) {
            audioBuffer.AddSoundFrame(rawSoundFrame);
        }

        protected override Boolean OpenStream(CancellationToken cancellationToken) {

            SetServerAndPort(80);

            tcpClient = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
            tcpClient.Connect(ipAddress, port);
            uploadStream = tcpClient.GetStream();
            String GET = BuildRequestHeader();
            Byte[] b = Encoding.UTF8.GetBytes(GET);
            // Only the request header is written here; the audio body follows in PlaybackLoop on the
            // same stream.
            uploadStream.Write(b, 0, b.Length);
            return true;
        }

        protected override void ClearSources() {
            // The null check and reset let ClearSources be called repeatedly, and before any
            // connection exists, without closing a client twice.
            if (tcpClient != null) {
                tcpClient.Close();
                tcpClient = null;
            }
        }

        protected override void PlaybackLoop(CancellationToken cancellationToken) {
            while (!cancellationToken.IsCancellationRequested) {
                Byte[] chunk1024 = audioBuffer.NextChunk();
                // A null chunk means nothing is ready yet; the loop tries again until the token is
                // cancelled.
                if (chunk1024 != null) {
                    uploadStream.Write(chunk1024, 0, chunk1024.Length);
                }
            }
        }

        /// <summary>
        /// Builds the PUT header with Basic credentials. Lines are joined with Environment.NewLine,
        /// and the trailing empty line ends the header block so that raw audio bytes can follow
        /// directly.
        /// </summary>
        private String BuildRequestHeader() {
            String auth = "Basic " + BasicAuthEncoder.EncodeBasic(credentials.UserName, credentials.Password);
            // The request declares a fixed Content-Length of 15436800 bytes, so the camera treats
            // the upload as one long body fed by PlaybackLoop.
            String message = String.Format("PUT /PSIA/Custom/EverFocus/uploadAudio HTTP/1.1{0}User-Agent: {1}{0}Host: {2}{0}Cache-Control: no-cache{0}Content-Type: application/octet-stream{0}Content-Length: 15436800{0}Authorization: {3}{0}{0}",
                Environment.NewLine, ClientInfo.UserAgent, ipAddress, auth); 
            return message;
        }
    }
}
