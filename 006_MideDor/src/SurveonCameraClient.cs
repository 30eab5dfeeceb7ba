/*
 * Talks to a camera device over its CGI HTTP API. Each query first logs in with the stored login
 * and password to get a session id, then sends one POST or GET that carries the session in a
 * header, and parses the text or HTML reply with a split or a regular expression. No session is
 * cached, so every call logs in again and the methods may be called in any order. The only shared
 * state is the connection parameters and one web client. When no session is obtained or the reply
 * cannot be parsed, the methods fall back to a default, an empty string, false or null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MideDor.DevCon.Surveon.Models;
using HttpPostMessageBodyContent = WebRequestData;

public class SurveonCameraClient
{
    /// <summary>
    /// Fallback ports returned by GetCameraPort when there is no session, the reply is empty, or
    /// the field cannot be read.
    /// </summary>
    private const int DefaultRTSPPort = 554;
    private const int DefaultTCPPort = 6002;
    private const string stream1Path = "/stream1";
    private const string stream2Path = "/stream2";

    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParameters;
    /// <summary>
    /// One client instance serves every request this object makes.
    /// </summary>
    private readonly CgiWebClient httpApiHelper = new CgiWebClient(false);

    public SurveonCameraClient(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
    {
        this._conParameters = conParams;
    }

    /// <summary>
    /// Gets session from Surveon device
    /// </summary>
    public string GetSessionId()
    {
        // Logs in by posting a form to the login CGI and takes the session id from the Set-Cookie
        // response header. No cookie gives an empty string and a cookie without a match gives
        // null; callers treat both as failure through IsNullOrEmpty.
        RequestSettings httpsWebRequest = new RequestSettings(_conParameters, "/cgi-bin/checkLogin.cgi");

        // Login and password are URL-encoded in the form body; the date goes in as it is.
        var bodyContent = new HttpPostMessageBodyContent(string.Format("username={0}&password={1}&localDate={2}", Uri.EscapeDataString(_conParameters.Login ?? string.Empty), Uri.EscapeDataString(_conParameters.Password ?? string.Empty), DateTime.Now.ToString("yyyy-MM-dd")));
        var webRequest = WebRequestFactory.CreatePostRequest(httpsWebRequest);

        var responseHeaders = httpApiHelper.ExecutePostRequestGetHeaders(webRequest, bodyContent);

        if (!responseHeaders.ContainsKey("Set-Cookie"))
            return string.Empty;

        // The lookbehind and lookahead take the text between sessionId= and the next semicolon, so
        // "sessionId=AB12; path=/" yields AB12, while a session id at the very end with no
        // semicolon does not match.
        var match = System.Text.RegularExpressions.Regex.Match(responseHeaders["Set-Cookie"], @"(?<=sessionId=).+?(?=;)");

        if (string.IsNullOrEmpty(match.Value))
            return null;

        return match.Value;
    }

    public string GetMotionSettings()
    {
        var session = GetSessionId();

        // Without a session the result is an empty string; otherwise it is the raw reply from
        // getMotion.cgi for body type=0.
        if (string.IsNullOrEmpty(session))
            return string.Empty;

        RequestSettings httpsWebRequest = new RequestSettings(_conParameters, "/cgi-bin/event/getMotion.cgi");
        // The session header is built as loginUser=...; sessionId=... here and in every other
        // request that needs a session.
        httpsWebRequest.AddHeader(string.Format("loginUser={0}; sessionId={1}", _conParameters.Login, session));

        var bodyContent = new HttpPostMessageBodyContent("type=0");
        var webRequest = WebRequestFactory.CreatePostRequest(httpsWebRequest);
        var response = httpApiHelper.ExecuteRequestGetStringResponse(webRequest, bodyContent, null, null);

        return response;
    }

    public bool SaveMotionSettings(string xml)
    {
        var session = GetSessionId();

        // Returns false when no session can be obtained; the XML string is posted unchanged as the
        // body.
        if (string.IsNullOrEmpty(session))
            return false;

        RequestSettings httpsWebRequest = new RequestSettings(_conParameters, "/cgi-bin/event/saveMotion.cgi");
        httpsWebRequest.AddHeader(string.Format("loginUser={0}; sessionId={1}", _conParameters.Login, session));

        var bodyContent = new HttpPostMessageBodyContent(xml);
        var webRequest = WebRequestFactory.CreatePostRequest(httpsWebRequest);
        var response = httpApiHelper.ExecuteRequestGetStringResponse(webRequest, bodyContent, null, null);

        return true;
    }

    /// <summary>
    /// Gets port number from device
    /// </summary>
    /// <returns>rtsp port number</returns>
    public int GetCameraPort(SurveonPortType portType = SurveonPortType.TCP)
    {
        int resultPort = DefaultTCPPort;
        // fieldIndex is the index of the field in the comma-separated reply: index 1 for the TCP
        // port and index 2 for the RTSP port.
        int fieldIndex = 1;
        // A port type that matches neither case keeps the TCP default and field index 1 set above.
        switch (portType)
        {
            case SurveonPortType.TCP:
                resultPort = DefaultTCPPort;
                fieldIndex = 1;
                break;
            case SurveonPortType.RTSP:
                resultPort = DefaultRTSPPort;
                fieldIndex = 2;
                break;
        }
        var portTypeDefaultPort = resultPort;
        var session = GetSessionId();

        if (string.IsNullOrEmpty(session))
            return portTypeDefaultPort;

        RequestSettings httpsWebRequest = new RequestSettings(_conParameters, "/cgi-bin/liveview/GetCameraParameter.cgi");
        httpsWebRequest.AddHeader(string.Format("loginUser={0}; sessionId={1}", _conParameters.Login, session));

        var bodyContent = new HttpPostMessageBodyContent("type=1");
        var webRequest = WebRequestFactory.CreatePostRequest(httpsWebRequest);

        var response = httpApiHelper.ExecuteRequestGetStringResponse(webRequest, bodyContent, null, null);

        if (string.IsNullOrEmpty(response))
            return portTypeDefaultPort;

        // For a reply such as "a,7000,8554", TCP reads 7000 and RTSP reads 8554. A reply with too
        // few fields, or a field StringToInt cannot convert, leaves the default.
        var results = response.Split(',');

        if (results.Length > fieldIndex)
        {
            portTypeDefaultPort = Basic.ConvertHelper.StringToInt(results[fieldIndex], portTypeDefaultPort);
        }

        return portTypeDefaultPort;
    }

    /// <summary>
    /// Gets stream path from device
    /// </summary>
    /// <param name="streamType">stream type</param>
    /// <returns>stream Path</returns>
    public string GetStreamPath(Gardalor.StreamTypes streamType)
    {
        int streamNumber = 1;
        string streamDefaultPath = stream1Path;

        // Any stream type other than Primary or Secondary falls back to stream 1 and /stream1.
        if (streamType == Gardalor.StreamTypes.Primary)
        {
            streamDefaultPath = stream1Path;
            streamNumber = 1;
        }
        else if (streamType == Gardalor.StreamTypes.Secondary)
        {
            streamDefaultPath = stream2Path;
            streamNumber = 2;
        }

        var session = GetSessionId();

        if (string.IsNullOrEmpty(session))
            return streamDefaultPath;

        RequestSettings httpsWebRequest = new RequestSettings(_conParameters, "/cgi-bin/network/network_port.cgi");
        httpsWebRequest.AddHeader(string.Format("loginUser={0}; sessionId={1}", _conParameters.Login, session));

        var webRequest = WebRequestFactory.CreateGetRequest(httpsWebRequest);

        var response = httpApiHelper.ExecuteRequestGetStringResponse(webRequest, null, null, null);

        if (string.IsNullOrEmpty(response))
            return streamDefaultPath;

        // Scrapes the strname{n} text input from the network port page. The attributes must appear
        // in exactly this order and the value must be word characters only, so value="live"
        // becomes /live. A name containing a dash or a slash does not match, and the default
        // stays.
        var pattern = string.Format("<input\\s+type=\"text\"\\s+id=\"strname{0}\"\\s+name=\"strname{0}\"\\s+maxlength=\"\\d+\"\\s+value=\"(?<path>\\w+)\"/>", streamNumber);
        var match = System.Text.RegularExpressions.Regex.Match(response, pattern);

        if (!string.IsNullOrEmpty(match.Groups["path"].Value))
        {
            streamDefaultPath = "/" + match.Groups["path"].Value;
        }

        return streamDefaultPath;
    }

    /// <summary>
    /// Reads the selected resolution of stream 1 or 2 from the video stream settings page. It
    /// returns null when there is no session, the reply is empty, nothing matches, or no option
    /// matches the selected value.
    /// </summary>
    public VideoResolution3 GetVideoResolution(Gardalor.StreamTypes streamType)
    {
        int streamNumber = 1;

        if (streamType == Gardalor.StreamTypes.Primary)
        {
            streamNumber = 1;
        }
        else if (streamType == Gardalor.StreamTypes.Secondary)
        {
            streamNumber = 2;
        }

        var session = GetSessionId();

        if (string.IsNullOrEmpty(session))
            return null;

        RequestSettings httpsWebRequest = new RequestSettings(_conParameters, "/cgi-bin/video/getVideoStream.cgi");
        httpsWebRequest.AddHeader(string.Format("loginUser={0}; sessionId={1}", _conParameters.Login, session));

        var webRequest = WebRequestFactory.CreateGetRequest(httpsWebRequest);

        var response = httpApiHelper.ExecuteRequestGetStringResponse(webRequest, null, null, null);
        response = ResponseDecoder.HtmlDecode(response);

        if (string.IsNullOrEmpty(response))
            return null;

        // Singleline lets the dot span lines. After name="s{n}Resolution, the case group repeats
        // once for each adjacent option of the form Label(WxH), and then var s = gives the
        // selected option, captured as a single digit.
        var pattern = string.Format("name=\"s{0}Resolution.*?(?<case><option\\s+value=\"(?<number>\\d+)\">\\w+\\((?<width>\\d+)x(?<height>\\d+)\\)</option>\\s*)+.*?var\\s+s\\s+=\\s+('|\")?(?<selectedValue>\\d).*?</script>", streamNumber);
        var match = System.Text.RegularExpressions.Regex.Match(response, pattern, System.Text.RegularExpressions.RegexOptions.Singleline);

        if (string.IsNullOrEmpty(match.Value))
        {
            Logger.LogError("Ошибка при получении параметров разрешения видеопотока", "{2A5EEB39-B977-447B-BB0E-D9C0DF907D19}");
            return null;
        }

        var selectedValue = Basic.ConvertHelper.StringToInt(match.Groups["selectedValue"].Value, 0);
        // Each capture of the case group is matched again to split out number, width and height.
        // With options 0 HD(1280x720) and 1 FHD(1920x1080) and var s = '1', the second option
        // gives 1920x1080.
        foreach (System.Text.RegularExpressions.Capture captc in match.Groups["case"].Captures)
        {
            pattern = "(?<case><option\\s+value=\"(?<number>\\d+)\">\\w+\\((?<width>\\d+)x(?<height>\\d+)\\)</option>)";
            match = System.Text.RegularExpressions.Regex.Match(captc.Value, pattern);

            if (string.IsNullOrEmpty(match.Value))
            {
                Logger.LogError("Ошибка при получении разрешения видеопотока", "{601DDA43-67D3-487D-A761-54F178394649}");
                return null;
            }

            var numberValue = Basic.ConvertHelper.StringToInt(match.Groups["number"].Value, 0);
            if (selectedValue == numberValue)
            {
                var width = Basic.ConvertHelper.StringToInt(match.Groups["width"].Value, 0);
                var height = Basic.ConvertHelper.StringToInt(match.Groups["height"].Value, 0);

                return new VideoResolution3(width, height);
            }
        }

        // No option number equals the selected value.
        return null;
    }

}
