/*
 * Changes a camera's network settings with one blocking GET to its parameter update CGI. The
 * request either switches the camera to DHCP or sets a static address with an optional mask and
 * gateway. ChangeIpException is thrown when the reply is empty or does not contain 'ok'.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Basic.Exceptions;
using Gardalor.IpDevices.IP;
using Gardalor.RealTimeFrameProviding;

public static class AxisIpAddressChanger
{
    #region Public methods

    public static void ChangeIpAddress(ConnectionParameters connectionParameters, IpChangeRequiredInfo ipChangeRequiredInfo)
    {
        var url = "/axis-cgi/admin/param.cgi?action=update&";
        if (ipChangeRequiredInfo.EnableDHCP)
        {
            url += "Network.BootProto=dhcp&Network.Resolver.ObtainFromDHCP=yes";
        }
        else
        {
            var args = new StringBuilder();
            args.AppendFormat("Network.BootProto=none&Network.IPAddress={0}", ipChangeRequiredInfo.NewAddress);
            // A null mask or gateway is left out of the query, so only the address is sent when
            // neither is given.
            if (ipChangeRequiredInfo.SubNetMask != null)
            {
                args.AppendFormat("&Network.SubnetMask={0}", ipChangeRequiredInfo.SubNetMask);
            }
            if (ipChangeRequiredInfo.GatewayAddress != null)
            {
                args.AppendFormat("&Network.DefaultRouter={0}", ipChangeRequiredInfo.GatewayAddress);
            }
            url += args.ToString();
        }
        var req = WebRequestFactory.CreateGetRequest(new RequestSettings(connectionParameters, url));
        var con = new HttpResponseReader(false);
        var response = con.GetResponseString(req, null, null, null);
        if (string.IsNullOrEmpty(response))
        {
            throw new ChangeIpException(@"Не пришел ответ от камеры, возможно IP-адрес не изменился");
        }
        // This is a case-insensitive substring test, so 'OK' anywhere in the reply counts as
        // success.
        if (response.IndexOf("ok", StringComparison.InvariantCultureIgnoreCase) == -1)
        {
            throw new ChangeIpException("Не удалось изменить IP-адрес камеры. Ответ: " + response);
        }
    }
    #endregion
}
