using System;
using System.IO;
using System.Net;
using System.Threading;
using Basic.Data;

namespace MideDor.DevCon.SimpleIP.Models.Simpleip.Video
{
    /// <summary>
    /// The SimpleIP SPC cameras' media stream on the "serverport" their /content/advc.asp page gives (the sub-stream of
    /// 006 MideDor/CameraStreamBase.cs and the session of CamCenter.cs's MJPEG and H.264 bases). No file gives its wire
    /// format, so it is read as the same vendor's HTTP media stream (the SPCHD type's FrameStreamProvider2): a
    /// multipart answer whose image parts are video and audio parts sound. Chosen (README): the request
    /// "/" with the vendor's "?audiostream=1" when sound is asked, the timeouts of 003's LegacyHttpCameraStream.
    /// </summary>
    public class SimpleIpSubStream
    {
        private readonly NetworkCredential credentials;
        private readonly string url;
        private readonly int timeoutMs;
        private HttpWebRequest request;
        private HttpWebResponse response;
        private Stream stream;

        public SimpleIpSubStream(NetworkCredential credentials, string host, int port, bool isNarrow,
            Simpleip_SPC600SStreamType streamType, bool isIpv6Enabled)
        {
            this.credentials = credentials;
            // An IPv6 address goes into the URL in brackets.
            if (isIpv6Enabled && host.Contains(":") && !host.StartsWith("["))
                host = "[" + host + "]";
            bool withSound = streamType == Simpleip_SPC600SStreamType.VideoAndAudio || streamType == Simpleip_SPC600SStreamType.AudioOnly;
            url = string.Format("http://{0}:{1}/{2}", host, port, withSound ? "?audiostream=1" : string.Empty);
            timeoutMs = isNarrow ? 45000 : 15000;
        }

        public bool Connect()
        {
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.KeepAlive = false;
                request.Credentials = credentials;
                request.Timeout = timeoutMs;
                request.ReadWriteTimeout = timeoutMs;
                response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();
                return true;
            }
            catch (WebException)
            {
                Close();
                return false;
            }
        }

        public void Close()
        {
            if (stream != null)
                stream.Close();
            if (response != null)
                response.Close();
            if (request != null)
                request.Abort();
            stream = null;
            response = null;
            request = null;
        }

        /// <summary>
        /// Reads the parts until the token is cancelled or the stream ends (an EndOfStreamException) and hands each
        /// part's body to the callback of its content type; a null callback drops its parts.
        /// </summary>
        public void Run(Action<byte[]> onVideo, Action<byte[]> onAudio, Action<byte[]> onMetadata, CancellationToken token)
        {
            var parser = new LegacyHttpParser(stream);
            while (!token.IsCancellationRequested)
            {
                ByteDataChunk chunk = parser.ReadChunk(token);
                if (chunk.Length <= 0)
                    continue;
                var body = new byte[chunk.Length];
                Buffer.BlockCopy(chunk.Buffer, chunk.BeginOffset, body, 0, chunk.Length);
                string contentType = parser.ContentType;
                Action<byte[]> target = contentType.Contains("image") || contentType.Contains("video") ? onVideo
                    : contentType.Contains("audio") ? onAudio : onMetadata;
                if (target != null)
                    target(body);
            }
        }
    }
}
