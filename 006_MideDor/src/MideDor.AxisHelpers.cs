using Basic;
using System;
using System.Net;

/// <summary>
/// Provides RTSP request parameters
/// </summary>
public class RtspPortResolver4
{
    public const string RtspCmdPortKey = "RTSPCmdPort";
	public const string EventPortKey = "EventPort";
    public const string DefaultHttpPort = "80";
    public const int DefaultRtspPort = 554;
	public const int DefaultEventPort = 12003;
	public const int ConnectRetryCount = 5;

    NetworkCredential _credential;
    int _defPort;
    string _hostName;

    /// <summary>
    /// Initializes an instance of the <see cref="RtspPortResolver4"/> class
    /// </summary>
    /// <param name="credential">User credentials</param>
    /// <param name="host">User camera host name</param>
    /// <param name="port">User camera port</param>
    public RtspPortResolver4(NetworkCredential credential, string host, int port)
    {
        _credential = credential;
        _hostName = host;
        _defPort = port;
    }

    /// <summary>
    /// Gets the camera's RTSP port
    /// </summary>
    /// <returns>The camera's RTSP port</returns>
    public int GetRTSPPort(string section, int defVal)
    {
        try
        {
            // The port query always goes to the configured HTTP port, not to the RTSP port being
            // looked up.
            var url = string.Format("http://{0}:{1}{2}", _hostName, _defPort, "/cgi-bin/Network_Set.cgi?portInfo_tag=get");
            // Load all Data from the specified url into a dictionary
            var data = HttpDeviceHelper.GetKeyValues(_credential, url);

            // A missing key or a value that is not an integer falls back to defVal instead of
            // failing.
            if (!data.ContainsKey(section))
            {
                return defVal;
            }

            if (!Int32.TryParse(data[section], out var parsedVal))
            {
                return defVal;
            }

            return parsedVal;
        }
        catch (System.Threading.ThreadAbortException)
        {
            return defVal;
        }
        catch (System.Threading.ThreadInterruptedException)
        {
            return defVal;
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при запросе RTSP-порта. Устовлен порт по умолчанию");
            return defVal;
        }
    }
}
