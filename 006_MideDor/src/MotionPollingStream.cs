/*
 * Polls the camera's motion input state over HTTP and turns it into detector sensor updates.
 * RunLoop calls ReadAndParse and then ThreadHelper.Sleep(1000), and repeats until RequestStop sets
 * the volatile abort flag. The flag is checked only between polls. A reply whose extracted
 * GIS_MOTION value is "1" calls InitSensorsState with a region covering the whole frame, and the
 * first other reply after that calls UpdateSensorsState once.
 */
using Gardalor;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.Frames.Meta.Detectors;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Basic.Device.CameraService;
using System.Windows;
using Gardalor.IpDevices.MediaStreaming;

public class MotionPollingStream : FrameProviderBase
{
    private string _motionDetectionState;
    private bool motionDetecion;
    /// <summary>
    /// This is volatile so the loop thread sees the value that RequestStop writes from another
    /// thread.
    /// </summary>
    private volatile bool isAbortedRequested;
    /// <summary>
    /// The single region spans 0 to 1 on both axes.
    /// </summary>
    private Rect[] _regionOfInterest = new Rect[] { new Rect(0d, 0d, 1d, 1d) };

    public MotionPollingStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.serverIpAddress = NetworkAddressHelper.PartOf(conParams.Address, AddressPart.IP, conParams.Address);
        this.serverListenPort = int.Parse(NetworkAddressHelper.PartOf(conParams.Address, AddressPart.Port, "80"));
        this.HTTP_REQStr = "/httpapi/GetState?action=getinput&GIS_MOTION1=0";
        this.RequestUrl = string.Format("http://{0}:{1}{2}", this.serverIpAddress, this.serverListenPort, this.HTTP_REQStr);
    }

    protected override bool TryStart()
    {
        // Only the text state and the abort flag are reset here; motionDetecion keeps its value
        // across restarts.
        _motionDetectionState = "";
        isAbortedRequested = false;
        return true;
    }

    protected override void RequestStop()
    {
        isAbortedRequested = true;
    }

    protected override void RunLoop()
    {
        while (!this.isAbortedRequested)
        {
            ReadAndParse();
            ThreadHelper.Sleep(1000);
        }

    }

    private void ReadAndParse()
    {
        string res = HttpHelper.Send(this.credentials, this.RequestUrl);
        ParseResult(res);

    }

    private void ParseResult(string response)
    {
        _motionDetectionState = FmtpParser.SubString(response, "GIS_MOTION", new char[] { '=' }, new char[] { ' ' });
        if (_motionDetectionState == "1")
        {
            // This call repeats on every poll for as long as the value stays "1".
            this.InitSensorsState(_regionOfInterest);
            motionDetecion = true;
        }
        else
        {
            // The flag limits UpdateSensorsState to the first reply other than "1" after motion
            // was seen.
            if (motionDetecion)
            {
                this.UpdateSensorsState(); 
                motionDetecion = false;
            }
        }
    }

}
