/*
 * Opens an RTSP stream whose port is read from the device's ini page over HTTP instead of being
 * taken from the address. OpenStream first fills the base provider's ipAddress and auxiliaryText
 * fields, then asks the device for the port, and only then calls the base OpenStream, which works
 * from those fields.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Linq;
using System.Threading;

using Basic;
using Basic.Reflection;
using Basic.Data;
using Basic.Network;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

public class PortDiscoveryStream2 : RtspFrameProvider
{
    public PortDiscoveryStream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        client.UseKeepAlive = false;
    }

    protected override bool OpenStream(CancellationToken token)
    {
        ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        // This port is 80 when the address gives none. It is replaced by the queried RTSP port a
        // few steps below.
        port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // Stream types other than main and sub leave auxiliaryText as it was.
        if (subParams.StreamType == Gardalor.StreamTypes.MainStream)
            auxiliaryText = MainChannelPath();
            else if (subParams.StreamType == Gardalor.StreamTypes.Extra)
                auxiliaryText = SubChannelPath();

        port = QueryRtspPort();

        return base.OpenStream(token);
    }

    /// <summary>
    /// Scans the ini page lines for the first one containing rtspport= and passes '=' and '&lt;' to
    /// TextParser as delimiters. If no line matches, buf stays empty and int.Parse throws, so the
    /// catch logs the failure and returns 554, the standard RTSP port, just as it does when the
    /// request fails.
    /// </summary>
    private int QueryRtspPort()
    {
        try
        {
            string url = string.Format("http://{0}{1}", conParams.Address, "/ini.htm");
            String[] lines = HttpDeviceHelper.GetLines(credentials, url);
            Logger.WriteInfo("Определение порта данных." + Environment.NewLine + "Запрос: " + url + Environment.NewLine + "Ответ: " + string.Join("\n", lines));

            string buf = string.Empty;

            foreach (var l in lines)
                if (l.Contains("rtspport="))
                {
                    buf = TextParser.GetFieldValue(l, "rtspport", new char[] { '=' }, new char[] { '<' });
                    break;
                }
            return int.Parse(buf);
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Определение порта данных не удалось.\r\n" + ex.Message);
            return 554;
        }
    }

    protected string MainChannelPath()
    {
        return "/0";
    }

    protected string SubChannelPath()
    {
        return "/1";
    }
}
