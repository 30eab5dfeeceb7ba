using System;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Gardalor.RealTimeFrameProviding;

public class FoscamSessionClient
{
    /// <summary>
    /// Порт для Jpeg потока.
    /// </summary>
    public const string DefaultPort = "80";
    /// <summary>
    /// Путь для получения Mpeg потока. 
    /// </summary>
    public const string Encoder1Path = "/encoder1";
    /// <summary>
    /// Путь для получения Mpeg потока. 
    /// </summary>
    public const string Encoder2Path = "/encoder2";
    #region fields...

    /// <summary>
    /// Null until Login receives a non-empty response.
    /// </summary>
    private string _sessionid;
    readonly string _ip;
    readonly int _port;
    readonly NetworkCredential _credentials;
    #endregion

    public string SessionId
    {
        get { return _sessionid; }
        set { _sessionid = value; }
    }
    /// <summary>
    /// Задает учетные данные, адрес и порт камеры для получения идентификатора сессии. 
    /// </summary>
    /// <param name="credentials"></param>
    /// <param name="hostname"></param>
    /// <param name="port"></param>
    public FoscamSessionClient(NetworkCredential credentials, string hostname, int port)
    {
        _credentials = credentials;
        _port = port;
        _ip = hostname;
    }
    /// <summary>
    /// Получение SessioId
    /// </summary>
    /// <returns> string</returns>
    public string Login()
    {
        try
        {
            string loginpath = string.Format("http://{0}:{1}{2}", _ip, _port, "/cgi-bin/login.pl");
            //Данные для запроса к камере.
            string parameters = string.Format("username={0}&passwd={1}", Uri.EscapeDataString(_credentials.UserName), Uri.EscapeDataString(_credentials.Password));
            // A null or empty response is logged and returns null. SessionId is left unchanged in
            // that case.
            string res = HttpDeviceHelper.PostFormText(_credentials, loginpath, parameters, System.Text.Encoding.UTF8, false);
            if (string.IsNullOrEmpty(res))
            {
                Logger.LogError("{1D8EDC47-FA31-46C2-BD32-E8F6E5FC7A40}");
                return null;
            }
            ///Регулярное выражение для извлечения идентификатора сессии.
            Match sessionId = Regex.Match(res, "sessionid=(?<sessionId>\\d+)");
            // A response containing "sessionid=12345" yields "12345". With no match, Value is an
            // empty string, so SessionId and the result become "" rather than null.
            SessionId = sessionId.Groups["sessionId"].Value;
            return SessionId;
        }
        catch (System.Threading.ThreadAbortException)
        {
            // Thread abort and interrupt are rethrown so the calling thread can stop. All other
            // exceptions are logged and return null.
            throw;
        }
        catch (System.Threading.ThreadInterruptedException)
        {
            throw;
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "{E0E1E097-2699-47AA-884E-8F36737FE924}");
            return null;
        }
    }
}
