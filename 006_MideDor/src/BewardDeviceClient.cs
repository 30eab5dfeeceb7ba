/*
 * Probes a camera over HTTP using one set of connection parameters, and every request goes through
 * a single static web client shared by all instances. Reachability is checked against the login
 * page and then the root page, the channel count is read from the sensor page, and the stream port
 * is scraped from the login page scripts. DS model detection queries the system information CGI
 * with the escaped credentials. Each lookup falls back to a default (the caller's channel count,
 * DefaultPort or false) when the device returns nothing usable.
 */
using System.Net;
using System.Text.RegularExpressions;

using Basic;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Exceptions;

/// <summary>
/// Класс с помощью которого определяют параметры телекамеры, используя её http-адрес.
/// </summary>
public class BewardDeviceClient
{
    #region .ctor

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="BewardDeviceClient"/>.
    /// </summary>
    /// <param name="conParams">Параметры подключения.</param>
    public BewardDeviceClient(ConnectionParameters conParams)
    {
        this.conParams = conParams;
    }

    #endregion

    /// <summary>
    /// Проверяем существование телекамеры Beward B-Series по данному ей адресу.
    /// </summary>
    public bool IsReachable()
    {
        // Short-circuit order means the root page is requested only when the login page comes back
        // empty.
        return CheckLoginPageExists() ||
               CheckRootPageExists();
    }

    /// <summary>
    /// Получаем количество каналов телекамеры Beward B-Series.
    /// </summary>
    /// <param name="streamsCount">Значение, возвращаемое, если количество определить не удалось.</param>
    public int GetChannelCount(int streamsCount)
    {
        string response = HttpRequestExecutor.ExecuteGetRequest(mWebExecutor, conParams, ConstFramePath);
        int iCount;
        // An empty or unmatched response falls back to the caller's value. For example,
        // GetChannelCount(1) against a page without the channelnum script returns 1.
        if (!TryParseChannelCount(response, out iCount))
            return streamsCount;

        return iCount;
    }

    /// <summary>
    /// Получаем порт из параметров телекамеры Beward B-Series.
    /// </summary>
    public int GetDefaultPort()
    {
        int iPort = DefaultPort;

        RequestSettings pageWithCfgUri = new RequestSettings(conParams, sComonPathTemplate);
        System.Net.WebRequest request = WebRequestFactory.CreateGetRequest(pageWithCfgUri);
        var contentText = mWebExecutor.DownloadString(request, null, null, null);
        // An empty login page keeps DefaultPort without trying any pattern.
        if ( string.IsNullOrEmpty(contentText))
            return iPort;

        // Three script patterns are tried in turn, and the first non-empty match is converted. For
        // example, a page with only "document.outcfg_frm.port.value='5050'" fails the first two
        // patterns and yields 5050 from the third.
        string portText = Regex.Match(contentText, "(?<=document\\.fmlogin\\.port\\.options\\[0\\]=new Option\\(')(\\d+)").Value;
        if ( string.IsNullOrEmpty(portText))
        {
            portText = Regex.Match(contentText, "(?<=document\\.outcfg_frm\\.port\\.options\\[0\\]=new Option\\(')(\\d+)").Value;
            if (string.IsNullOrEmpty(portText))
            {
                portText = Regex.Match(contentText, "(?<=document\\.outcfg_frm\\.port\\.value=')(\\d+)").Value;
                if (!string.IsNullOrEmpty(portText))
                    iPort = Basic.ConvertHelper.StringToInt(portText, DefaultPort);
            }
            else
                iPort = Basic.ConvertHelper.StringToInt(portText, DefaultPort);
        }
        else
            iPort = Basic.ConvertHelper.StringToInt(portText, DefaultPort);

        return iPort;
    }

    /// <summary>
    /// Проверяем, является ли устройство моделью DS.
    /// </summary>
    public bool IsDsDevice()
    {
        // A null login or password is sent as an empty string, and both are URI-escaped before
        // being placed into the query template.
        System.Net.WebRequest request = WebRequestFactory.CreateGetRequest(
            new RequestSettings(conParams, string.Format(sTemplateSystemInfo, System.Uri.EscapeDataString(conParams.Login ?? string.Empty), System.Uri.EscapeDataString(conParams.Password ?? string.Empty))));
        // The one-second timeout keeps this probe short.
        request.Timeout = 1 * 1000;
        try
        {
            string result = mWebExecutor.DownloadString(request, null, null, null);
            return !string.IsNullOrEmpty(result) &&
                    Regex.IsMatch( result, sModelName, RegexOptions.IgnoreCase );
        }
        catch (CgiCommandExecutorException ex)
        {
            // Only an HTTP 404 wrapped in a WebException counts as "not a DS device". Any other
            // failure, including a different status code or a non-protocol error, is rethrown to
            // the caller.
            if( !(ex.InnerException is System.Net.WebException) )
                throw;

            var webException = ex.InnerException as System.Net.WebException;
            if( webException.Status != System.Net.WebExceptionStatus.ProtocolError )
                throw;

            if( !(((System.Net.HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.NotFound) )
                throw;

            return false;
        }
    }

    /// <summary>
    /// Проверяем существование страницы входа телекамеры Beward B-Series.
    /// </summary>
    bool CheckLoginPageExists()
    {
        string response = HttpRequestExecutor.ExecuteGetRequest(mWebExecutor, conParams, sComonPathTemplate);
        return !string.IsNullOrEmpty(response);
    }

    /// <summary>
    /// Проверяем существование корневой страницы телекамеры Beward B-Series.
    /// </summary>
    bool CheckRootPageExists()
    {
        string result;
        try
        {
            result = HttpRequestExecutor.ExecuteGetRequest(mWebExecutor, conParams, sWebViewerPath);
        }
        catch (CgiCommandExecutorException ex)
        {
            // An unauthorized failure still proves a device answered at this address, so it counts
            // as reachable. Other wrapped failures return false.
            return ex.InnerException is UnauthorizedException;
        }

        return !string.IsNullOrEmpty(result);
    }

    /// <summary>
    /// Парсим ответ о количестве каналов.
    /// </summary>
    /// <param name="response">Ответ телекамеры.</param>
    /// <param name="streamsCount">Выходное значение количества каналов.</param>
    internal static bool TryParseChannelCount(string response, out int streamsCount)
    {
        streamsCount = 0;

        if( string.IsNullOrEmpty( response ) )
            return false;

        // The regex is case-insensitive and culture-invariant. For example,
        // "document.outcfg_frm.channelnum.value='4'" sets streamsCount to 4.
        Match match = rFrameResolutionReg.Match(response);
        if (!match.Success)
            return false;

        streamsCount = int.Parse(match.Groups["count"].Value);
        return true;
    }

    const string sComonPathTemplate = "/login.asp";
    const string ConstFramePath = "/sensor.asp";
    const string sWebViewerPath = "/";
    const string sTemplateSystemInfo = "/cgi-bin/systeminfo_cgi?user={0}&pwd={1}";
    const string sModelName = @"DeviceModel\s*=\s*DS";

    /// <summary>
    /// Serves both as the fallback port and as the key the producer uses to look up an externally
    /// defined port, so changing it affects both uses.
    /// </summary>
    public static int DefaultPort = 5000;

    static readonly Regex rFrameResolutionReg = new Regex("document.outcfg_frm.channelnum.value='(?<count>\\d+)'", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    readonly ConnectionParameters conParams;

    // инструментарий для выполнения http-запросов
    static readonly CgiWebClient mWebExecutor = new CgiWebClient(false);
}
