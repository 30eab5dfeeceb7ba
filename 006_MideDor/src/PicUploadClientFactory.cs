/*
 * Builds HTTP stream clients for the picture upload endpoint, and every client shares one set of
 * PUT settings whose body is fixed XML.
 */
using System.Net;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.Http;

internal static class PicUploadClientFactory
{
    private static readonly HttpRequestSettings UploadPicOptions;

    /// <summary>
    /// Runs once before first use, so every client gets the same settings instance, and any change
    /// to it would reach all clients.
    /// </summary>
    static PicUploadClientFactory()
    {
        var options = new HttpRequestSettings();
        options.Method = HttpRequestType.Put;
        options.Message = (
            "<?xml version=\"1.0\"?><UploadPic version=\"1.0\" xmlns=\"http://urn:selfextension:psiaext-ver10-xsd\"><uploadPicPriority>1</uploadPicPriority></UploadPic>");
        UploadPicOptions = options;
    }

    public static HttpStreamClient InitializeHttpClient(ConnectionParameters conParams, NetworkCredential credential)
    {
        // Host, port and TLS choice are read from the connection parameters on each call, so the
        // client reflects their values at that moment.
        string ipAddress = ConnectionHelper.GetIpAddress(conParams);
        var port = ConnectionHelper.GetNetworkPortFromAddress(conParams, 80);
        var isSecure = ConnectionHelper.IsSecureConnectionEnabled(conParams);
        return new HttpStreamClient(ipAddress, port, "/ISAPI/ITC/uploadPic", credential, isSecure, UploadPicOptions, conParams.IsIpv6Enabled);
    }
}
