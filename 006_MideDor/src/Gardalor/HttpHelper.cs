// The HTTP client 006's Kedacom PTZ controller (KedacomPtzController.cs) sends its kdsapi requests on (HttpHelper.HTTP); no
// file declares it. Written as its sister Kedacom clients (DeviceInfoClient, PtzClient) hold theirs: one CgiWebClient
// without keep-alive, shared by every caller.
internal static class HttpHelper
{
    public static readonly CgiWebClient HTTP = new CgiWebClient(false);
}
