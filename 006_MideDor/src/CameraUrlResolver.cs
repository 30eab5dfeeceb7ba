/*
 * Sends an HTTP GET through one shared CgiWebClient to a path the caller supplies and picks single
 * values out of the text reply with regular expressions: the RTSP port and the media access name.
 * Each method issues its own request, and neither throws when its pattern is not found.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

public class CameraUrlResolver
{
    private readonly ConnectionParameters _conParams = null;

    public CameraUrlResolver(ConnectionParameters conParams)
    {
        this._conParams = conParams;
    }
    
    /// <summary>
    /// Получение текущих параметров камеры
    /// </summary>
    public int GetRtspPort(string str_getvideoparamsRequestPath_sysinfo)
    {
        string _systemResponse = HttpRequestExecutor.ExecuteGetRequest(HttpCommandSender, _conParams, str_getvideoparamsRequestPath_sysinfo);
        Match _getPort = Regex.Match(_systemResponse, @"(?<=network_rtsp_port=')(\d+)");
        
        if (!_getPort.Success)
        {
            Logger.LogError("An error occurred while getting RTSP port");
            // Without a network_rtsp_port='…' match the method logs the problem and returns 554
            // instead of failing.
            return 554;
        }

        var _fixPort = int.Parse(_getPort.Value);
        
        return _fixPort;
    }

    public string GetMediaPath(string str_getvideoparamsRequestPath_sysinfo)
    {
        string _systemResponse = HttpRequestExecutor.ExecuteGetRequest(HttpCommandSender, _conParams, str_getvideoparamsRequestPath_sysinfo);
        Match _getAccessname = Regex.Match(_systemResponse, @"(?<=accessname=')(.*)(?=')");
        
        if (_getAccessname.Success)
        {
            return _getAccessname.Value;
        }

        Logger.LogError("An error occurred while getting media path");
        
        // An empty string is what callers get when no accessname match is found.
        return string.Empty;
    }

    private static readonly CgiWebClient HttpCommandSender = new CgiWebClient(false);
}
