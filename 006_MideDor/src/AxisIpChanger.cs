/*
 * Changes a camera's network settings with one param.cgi update request. The request either
 * switches the camera to DHCP or sets a static address, adding a subnet mask and gateway when they
 * are given. The camera's text reply is then checked for "ok".
 */
using System;
using System.Net;
using System.Text;
using Gardalor.RealTimeFrameProviding;
using System.Net.Cache;
using System.Net.Security;
using System.Net.Sockets;
using Basic;
using Basic.Exceptions;
using Basic.Media.Video;
using Basic.Net;
using Gardalor.IpDevices.IP;


    public static class AxisIpChanger
    {
        public static void ChangeIpAddress(ConnectionParameters connectionParameters, IpChangeRequiredInfo ipChangeRequiredInfo)
        {
            var requestString = @"/axis-cgi/admin/param.cgi?action=update&";
            if (ipChangeRequiredInfo.EnableDHCP)
            {
                requestString += "Network.BootProto=dhcp&Network.Resolver.ObtainFromDHCP=yes";
            }
            else
            {
                var sb = new StringBuilder();
                sb.AppendFormat("Network.BootProto=none&Network.IPAddress={0}", ipChangeRequiredInfo.NewAddress);

                // A null mask or gateway is simply left out of the query string; only the address
                // is always sent in static mode.
                if (ipChangeRequiredInfo.SubNetMask != null)
                {
                    sb.AppendFormat("&Network.SubnetMask={0}", ipChangeRequiredInfo.SubNetMask);
                }

                if (ipChangeRequiredInfo.GatewayAddress != null)
                {
                    sb.AppendFormat("&Network.DefaultRouter={0}", ipChangeRequiredInfo.GatewayAddress);
                }
                requestString += sb.ToString();
            }

            var request = WebRequestFactory.CreateWebRequest( new CgiRequest2(connectionParameters, requestString));
            var get = new CgiWebClient(false);
            var response = get.SendRequest(request, null, null, null);
            // An empty or missing reply is reported as a failure.
            if (string.IsNullOrEmpty(response))
                throw new ChangeIpException("Не пришел ответ от камеры, возможно IP-адрес не изменился");

            // The check is a case-insensitive substring search, so any reply containing "ok"
            // anywhere counts as success.
            if (response.IndexOf("ok", StringComparison.InvariantCultureIgnoreCase) == -1)
            {
                throw new ChangeIpException("Не удалось изменить IP-адрес камеры. Ответ: " + response);
            } 
        }
    }
