/*
 * Opens the device's second channel over RTSP, with the port read from the device's ini page
 * instead of the address. OpenStream fills the base provider's ipAddress, port and auxiliaryText
 * fields and then calls the base OpenStream. The port query falls back to 554 on any failure.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Linq;
using System.Threading;

using Basic;
using Gardalor.RealTimeFrameProviding;
using Basic.Reflection;
using Basic.Network;
using Basic.Data;
using Basic.Utils.Network;
using Gardalor.IpDevices;

public class PsiaSubStream : RtspFrameProvider
{
    public PsiaSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        client.UseKeepAlive = false;
    }

    protected override bool OpenStream(CancellationToken token)
    {
        ipAddress = AddressParser.GetAddressPart(
            conParams.Address, AddressPart.IpAddress, conParams.Address);
        port = int.Parse(
            AddressParser.GetAddressPart(
            conParams.Address, AddressPart.Port, "80"));

        // The stream type is not checked here. Every instance requests /1, whatever subParams
        // holds.
        auxiliaryText = SubChannelPath();
        port = QueryRtspPort();

        return base.OpenStream(token);
    }

    /// <summary>
    /// If no line contains rtspport=, buf stays empty and int.Parse throws. The catch then logs and
    /// returns 554, the same as for a failed request.
    /// </summary>
    private int QueryRtspPort()
    {
        try
        {
            string url = string.Format("http://{0}{1}", conParams.Address, "/ini.htm");
            String[] lines = HttpDeviceHelper.GetLines(credentials, url);
            Logger.Log("Определение порта данных." +Environment.NewLine+ "Запрос: " + url + Environment.NewLine + "Ответ: " + string.Join("\n", lines));
            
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
            Logger.LogError2(ex, "Определение порта данных не удалось.\r\n" + ex.Message);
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

    /// <summary>
    /// The body is empty, so calling this changes nothing.
    /// </summary>
    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
    }
}
