using System;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

namespace MideDor.DevCon.NoviCAM.Models.Detection
{
    /// <summary>
    /// The NOVIcam detection stream the plug-ins put in their channels' detection slots, as its DVRIP sister
    /// Caldabex_6xxx_DetectionSubStream: the metadata track of the camera's RTSP stream (DefaultSubStream), its video left
    /// to the channel's video streams (no file lays out the 34567 port's alarm messages). And the login ArchiveFileQuery
    /// asks of it (made with no sub-stream parameters, never started) on its own connection to the device's port 34567:
    /// the DVRIP login (command 1000, the password's hash), as DvripSession logs its command connection in, and the
    /// session id of the answer, as the hex text after "0x".
    /// </summary>
    internal class NoviCAM_DetectionSubStream : DefaultSubStream
    {
        private readonly ConnectionParameters _conParams;
        private string _sessionId;

        public NoviCAM_DetectionSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams ?? new SubStreamParameters(Gardalor.StreamTypes.Primary))
        {
            _conParams = conParams;
        }

        protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler
        {
            get { return frame => { }; }
        }

        public bool Authentificate(NetworkStream stream)
        {
            var client = new DvripClient(stream, 0);
            client.SendCommand(1000, string.Format("{{ \"EncryptType\" : \"MD5\", \"LoginType\" : \"DVRIP-Web\", \"PassWord\" : \"{0}\", \"UserName\" : \"{1}\" }}\n",
                AlphanumericKeyGenerator.ConvertHexToAlphanumericKey(_conParams.Password), _conParams.Login));
            Match match = Regex.Match(client.ReadResponse(), "SessionID.*?0x(?<sessionId>\\w+)");
            _sessionId = match.Groups["sessionId"].Value;
            return match.Success;
        }

        public string GetSessionId()
        {
            return _sessionId;
        }
    }
}
