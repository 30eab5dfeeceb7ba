/*
 * Opens an RTSP stream that needs an HTTP login first. OpenStream posts the credentials to
 * /login.cs, keeps the session id from the reply, and only then lets the base class open the
 * stream. GetMediaPath builds the stream path from that id, so it depends on a successful login.
 * ClearSources sends a logout with the same id before the base cleanup runs.
 */
using HttpUtility = System.Web.HttpUtility;
using HttpWebResponse = System.Net.HttpWebResponse;
using HttpWebRequest = System.Net.HttpWebRequest;
using StreamTypes = Gardalor.StreamTypes;
using Gardalor.Config;
using Gardalor.IpDevices.Exceptions;
using Gardalor.RealTimeFrameProviding;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.XPath;
using StreamHelpers;


namespace CameraStreaming
{
    internal class LoginSessionConnection : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
    {
        private string _sessionId;
        private readonly CgiWebClient _httpSession = new();
        /// <summary>
        /// Captures the digits after sessionID=, in any letter case.
        /// </summary>
        private readonly Regex _sessionIdRegex = new Regex("sessionID=(?<sessionId>\\d+)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        public LoginSessionConnection(
                   ConnectionParameters connectionParameters,
                   SubStreamParameters subStreamParameters) :
                   base(connectionParameters, subStreamParameters)
        {
        }

        protected override bool OpenStream(CancellationToken token)
        {
            string relativeUri = "/login.cs";
            // Login and password are escaped before they are put into the form body.
            string postData = string.Format("action=login&userName={0}&password={1}", System.Uri.EscapeDataString(conParams.Login ?? string.Empty), System.Uri.EscapeDataString(conParams.Password ?? string.Empty));
            string stringForCheck = HttpRequestExecutor.ExecutePostRequest(_httpSession, conParams, relativeUri, postData);
            Match match = _sessionIdRegex.Match(stringForCheck);
            // A reply without a session id throws UnauthorizedException, so the base stream is
            // never opened.
            if (!match.Success)
            {
                throw new UnauthorizedException();
            }
            _sessionId = (match.Groups["sessionId"].Value);
            return base.OpenStream(token);
        }

        protected override void ClearSources()
        {
            // If no login has succeeded, the null session id formats as an empty string in the
            // logout request.
            string relativeUri = string.Format("/logout.cs?sessionID={0}&action=logout", _sessionId);
            HttpRequestExecutor.ExecuteGetRequest(_httpSession, conParams, relativeUri);
            base.ClearSources();
        }

        protected override string GetMediaPath()
        {
            // Main uses channel 1; every other stream type uses channel 3.
            var streamType = subParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 3;
            var channel = subParams.StreamType == Gardalor.StreamTypes.Main ? "Channel1" : "Channel3";
            return string.Format("/StreamingSetting?version=1.0&sessionID={0}&action=getRTSPStream&ChannelID={1}&ChannelName={2}&EncoderPort=0", _sessionId, streamType, channel);
        }

        protected override int GetTcpPort()
        {
            // The RTSP port is fixed at 554 regardless of the connection parameters.
            return 554;
        }
    }
}
