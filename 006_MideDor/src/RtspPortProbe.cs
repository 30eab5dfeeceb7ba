using System.Net;
using Basic;
using Gardalor.IpDevices;
using System.Text;

/// <summary>
/// Supplements the communication-specific methods
/// </summary>
public static class RtspPortProbe
{
    private const int _RTSP_DEFAULT_PORT = 554;

    /// <summary>
    /// Detect the RTSP port number in use by a given device
    /// </summary>
    /// <param name="authInfo">The network credential.</param>
    /// <returns>RTSP Port Number</returns>
    public static int QueryRtspPort(NetworkCredential authInfo, string strIP)
    {
        // Construct the query string for requesting information from the device
        const string strQueryServiceDetails =
            "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"http://tempuri.org/\"><soapenv:Header/><soapenv:Body><tem:GetRTSPPort/></soapenv:Body></soapenv:Envelope>";

        string strResponse = HttpDeviceHelper.PostFormText(authInfo, strIP, strQueryServiceDetails, Encoding.UTF8, false);

        if (string.IsNullOrEmpty(strResponse))
        {
            Logger.LogError("Ошибка при опеределении RTSP-порта", "EF844419-65DA-4A86-899E-7BD86EBFD5F2");
            return _RTSP_DEFAULT_PORT;
        }
        else
        {
            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(strResponse,
                @"(?<=GetRTSPPortResult>)(\d+)");

            // When nothing matches, Match.Value is empty and the parser is given 554 as its
            // fallback.
            int rtspPortNumber = Basic.ConvertHelper.StringToInt(match.Value, _RTSP_DEFAULT_PORT);
            return rtspPortNumber;
        }
    }
}
