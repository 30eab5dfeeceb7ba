/*
 * Watches camera motion events rather than video. The constructor fixes Host, Port and the event
 * CGI path so the inherited SendRequest can use them. StartReceiving then reads CRLF-delimited
 * messages from Stream, reports motion when a message contains motion_detected_1=on and clears it
 * on motion_detected_1=off.
 */
using System;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using MideDor.DevCon.Trendnet.Basic.Parser;

public class MotionDetectionCamera : HttpCameraBase
{
    public MotionDetectionCamera(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Host = NetworkAddressHelper.SplitAddress(conParams.Address, AddressPart.Host, conParams.Address);
        Port = Int32.Parse(NetworkAddressHelper.SplitAddress(conParams.Address, AddressPart.Port, "80"));
        Path = "/cgi/web_event.cgi";
        ContentBase = string.Format("http://{0}:{1}{2}", Host, Port, Path);
    }

    /// <summary>
    /// The single rectangle reported on every 'on' message: origin (0,0), width and height 1.
    /// </summary>
    Rect[] motionRegions = new Rect[] { new Rect(0, 0, 1, 1) };

    protected override void StartReceiving()
    {
        BorderedStreamReader parserTCP = new BorderedStreamReader(Stream,
              new byte[] { 13, 10 },
              new byte[] { 13, 10 },
              IncomingBorder.NoBorders);

        // The loop has no exit of its own; it ends only when an exception escapes, such as the one
        // thrown for a null message. Messages with neither marker are ignored.
        while (true)
        {
            byte[] tcpBuf = parserTCP.GetMessageFromStream();
            if (tcpBuf == null)
                throw new SubStreamException("Парсер возвратил пустой массив.");

            string response = System.Text.Encoding.ASCII.GetString(tcpBuf);
            if (response.Contains(@"motion_detected_1=on"))
            {
                CompleteMotionRegionSync(motionRegions);
            }
            else if (response.Contains(@"motion_detected_1=off"))
            {
                ResetMotionRegionSync();
            }
        }
    }

    protected override string GetPrimaryPath()
    {
        return null;
    }

    protected override string GetSecondaryPath()
    {
        return null;
    }
}
