/*
 * Fetches three device settings over HTTP GET and pulls each value out of the text reply with a
 * regular expression of the form name='value'. Each method builds RequestSettings from the shared
 * connection parameters and a CGI path, downloads through the one CgiWebClient, and parses the
 * result. When the value is missing or empty, the serial number comes back as null and each port
 * falls back to a fixed number.
 */
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;

public class DeviceInfoReader
{
    private readonly ConnectionParameters conParams;
    private readonly CgiWebClient reqHelper = new CgiWebClient(false);

    public DeviceInfoReader(ConnectionParameters conParams)
    {
        this.conParams = conParams;
    }

    public string GetSerialNumber()
    {
        var restRequest = new RequestSettings(conParams, "/cgi-bin/viewer/getparam.cgi?system_info_serialnumber");

        var webRequest = WebRequestFactory.CreateGetRequest(restRequest);
        var reqResult = reqHelper.DownloadString(webRequest);

        // A failed match yields an empty group value, so no match and an empty value both lead to
        // null.
        var match = Regex.Match(reqResult, @"system_info_serialnumber='(?<serialNumber>.*)'");

        if (!string.IsNullOrEmpty(match.Groups["serialNumber"].Value))
            return match.Groups["serialNumber"].Value;
        return null;
    }

    public int GetAudioPort()
    {
        var restRequest = new RequestSettings(conParams, "/cgi-bin/admin/getparam_cache.cgi?network_rtp_audioport");

        var webRequest = WebRequestFactory.CreateGetRequest(restRequest);
        var reqResult = reqHelper.DownloadString(webRequest);

        var match = Regex.Match(reqResult, @"network_rtp_audioport='(?<audioPort>.*)'");
        // The fixed 5558 is returned only when the group is empty; a present value goes through
        // StringToInt with 0 as its fallback argument.
        if (!string.IsNullOrEmpty(match.Groups["audioPort"].Value))
            return Basic.ConvertHelper.StringToInt(match.Groups["audioPort"].Value, 0);
        return 5558;
    }

    public int GetSipPort()
    {
        var restRequest = new RequestSettings(conParams, "/cgi-bin/admin/getparam_cache.cgi?network_sip_port");

        var webRequest = WebRequestFactory.CreateGetRequest(restRequest);
        var reqResult = reqHelper.DownloadString(webRequest);

        var match = Regex.Match(reqResult, @"network_sip_port='(?<sipPort>.*)'");
        if (!string.IsNullOrEmpty(match.Groups["sipPort"].Value))
            return Basic.ConvertHelper.StringToInt(match.Groups["sipPort"].Value, 0);
        return 5060;
    }
}
