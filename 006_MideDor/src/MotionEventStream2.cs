/*
 * Detects motion by polling the camera's state over HTTP once a second and turning the GIS_MOTION
 * field into motion and no-motion events. OpenStream resets the state, and PlaybackLoop alternates
 * one request with a one-second sleep. ClearSources sets a volatile flag that ends the loop from
 * another thread. Motion is always reported for one area spanning 0 to 1 on both axes.
 */
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Net;
using Gardalor.Frames.Video;
using Gardalor;
using Basic.Utils.Network;
using System.Windows;

#region PixEvent 

public class MotionEventStream2 : CameraStreamBase
{
    private string s_sGIS_MOTION;
    private bool b_inMotionAlarmMode = false;
    private volatile bool b_needStop = false;


    private Rect[] area = new Rect[] { new Rect(0.0, 0, 1.0, 1.0) };

    public MotionEventStream2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IP, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        auxiliaryText = "/httpapi/GetState?action=getinput&GIS_MOTION1=0";
        auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);
    }

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        s_sGIS_MOTION = "";
        b_needStop = false;

        return true;
    }

    protected override void ClearSources()
    {
        b_needStop = true;
    }

    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        while (!b_needStop && !cancelToken.IsCancellationRequested)
        {
            LookupMovement();
            ThreadHelper.SleepSafely(1000);
        }
    }

    private void LookupMovement()
    {
        string sRes = HttpDeviceHelper.GetTextWithOptions(credentials, auxiliaryLabel);
        ParseMessage(sRes);
    }

    /// <summary>
    /// Every poll that reads "1" raises OnMotionDetected again. OnNoMotionDetected fires only once,
    /// on the first poll after motion that reads anything else, including an empty or missing
    /// value.
    /// </summary>
    private void ParseMessage(string a_sMessage)
    {
        s_sGIS_MOTION = TextParser.GetFieldValue(a_sMessage, "GIS_MOTION", new char[] { '=' }, new char[] { ' ' });

        if (s_sGIS_MOTION == "1")
        {
            OnMotionDetected(area);
            b_inMotionAlarmMode = true;
            return;
        }

        if (b_inMotionAlarmMode)
        {
            OnNoMotionDetected();
            b_inMotionAlarmMode = false;
        }
    }
}

#endregion
