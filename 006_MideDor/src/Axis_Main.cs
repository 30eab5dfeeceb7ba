/*
 * Sends an Axis param.cgi update that switches the camera either to DHCP or to a static address
 * with an optional mask and gateway. It throws ChangeIpException if no reply comes back or if the
 * reply lacks "ok".
 */
using System;
using System.Text;
using Gardalor.IpDevices.IP;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;


public static class Axis_Main
{
    /// <summary>
    /// Изменяет сетевые настройки камеры.
    /// </summary>
    /// <param name="connectionParameters"></param>
    /// <param name="ipChangeRequiredInfo"></param>
    public static void ChangeIpAddress(ConnectionParameters connectionParameters, IpChangeRequiredInfo ipChangeRequiredInfo)
    {
        var requestString = "/axis-cgi/admin/param.cgi?action=update&";

        // When DHCP is enabled, NewAddress, SubNetMask and GatewayAddress are ignored.
        if (ipChangeRequiredInfo.EnableDHCP)
            requestString += "Network.BootProto=dhcp&Network.Resolver.ObtainFromDHCP=yes";
        else
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Network.BootProto=none&Network.IPAddress={0}", ipChangeRequiredInfo.NewAddress);
            if (ipChangeRequiredInfo.SubNetMask != null)
                sb.AppendFormat("&Network.SubnetMask={0}", ipChangeRequiredInfo.SubNetMask);
            if (ipChangeRequiredInfo.GatewayAddress != null)
                sb.AppendFormat("&Network.DefaultRouter={0}", ipChangeRequiredInfo.GatewayAddress);

            requestString += sb.ToString();
        }

        var request = WebRequestFactory.CreateRequest(new PsiaRequest(connectionParameters, requestString));
        var http = new CameraHttpClient(false);
        var resultCommand = http.SendCommand(request, null, null, null);

        if (string.IsNullOrEmpty(resultCommand))
            throw new ChangeIpException("Не пришел ответ от камеры, возможно IP-адрес не изменился");

        // This is a case-insensitive substring test, so any reply that contains "ok" anywhere
        // counts as success.
        if (resultCommand.IndexOf("ok", StringComparison.InvariantCultureIgnoreCase) == -1)
            throw new ChangeIpException("Не удалось изменить IP-адрес камеры. Ответ: " + resultCommand);
    }
}
