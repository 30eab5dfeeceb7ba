/*
 * Drives a pan-tilt camera through HTTP requests built on the base URL and credentials from the
 * base class. Init reads the camera-control parameters once, and stores the non-blank preset names
 * that SetPresetPosition later looks up by index. Step and continuous moves share
 * BuildMoveRequests, which turns signed X and Y values into speed requests followed by direction
 * requests. StepMove sends these requests in turn, while StartContinuousMove hands them to a
 * background thread. Stop and CleanUp wait for that thread and release it.
 */
using System;
using System.Linq;
using System.ServiceModel;
using net.onvif.www.family2008._10.device;
using System.ServiceModel.Discovery;
using Basic.Utils.Web;
using System.Threading;
using System.Drawing;
using Gardalor.IpDevices.PTZ;

class HttpPtzController : PtzControllerBase
{
    /// <summary>
    /// Set only by StartContinuousMove and cleared by Stop or CleanUp once the thread has been
    /// waited on.
    /// </summary>
    private Thread moveThread;
    public HttpPtzController(string address, string user, string passwd)
        : base(address, user, passwd)
    { 
    }

    /// <summary>
    /// Must run before GetPresetsNames or SetPresetPosition, because presetNames is only assigned
    /// here.
    /// </summary>
    public override void Init()
    {

        string url = string.Format("{0}cgi-bin/admin/getparam.cgi?camctrl", base.GetBaseUrl());
        string[] mas = HttpHelper3.CameraRequest(base.GetCredentials(), url);
        int countRA = 0;
        // The first pass counts preset entries whose value is not a single space, so the array can
        // be allocated at its exact size. The second pass fills it in the same order.
        foreach (string s in mas)
        {
            if (s.Contains("presetname"))
            {
                string str = ConfigParser.ExtractValue(s, "presetname", new char[] { '=' }, new char[] { '\r' });
                // The comparison is on the untrimmed value, so only a value of exactly one space
                // is treated as an empty preset.
                if (str != " ")
                    countRA++;
            }
        }
        presetNames = new string[countRA];
        int iSkrip = 0;
        foreach (string s in mas)
        {
            if (s.Contains("presetname"))
            {
                string str = ConfigParser.ExtractValue(s, "presetname", new char[] { '=' }, new char[] { '\r' });
                if (str != " ")
                {
                    presetNames[iSkrip] = str.Trim();
                    iSkrip++;
                }
            }
        }

        this.PtzCapabilities.MoveToSupports = true;
        this.PtzCapabilities.HomePositionSupports = true;
        this.PtzCapabilities.SupportedStepMoveDirections =         PanTiltDirection.UP |
                                                                    PanTiltDirection.DOWN |
                                                                    PanTiltDirection.LEFT |
                                                                    PanTiltDirection.RIGHT |
                                                                    PanTiltDirection.UP_LEFT |
                                                                    PanTiltDirection.UP_RIGHT |
                                                                    PanTiltDirection.DOWN_LEFT |
                                                                    PanTiltDirection.DOWN_RIGHT;
    }

    public override void CleanUp()
    {
        if (this.moveThread != null)
        {
            ThreadHelper.WaitOneMoments(this.moveThread);
            this.moveThread = null;
        }
    }

    public override string[] GetPresetsNames()
    {
        return this.presetNames;
    }

    /// <summary>
    /// n indexes the array filled by Init, and the camera receives the preset's name rather than
    /// its number.
    /// </summary>
    public override void SetPresetPosition(int n)
    {
        HttpHelper3.ExecuteGetRequest(base.GetCredentials(), string.Format(
            "{0}cgi-bin/recall.cgi?recall={1}", base.GetBaseUrl(), this.presetNames[n]));
    }
    public override void MoveToHome()
    {
        HttpHelper3.ExecuteGetRequest(base.GetCredentials(), 
            string.Format("{0}cgi-bin/camctrl.cgi?move=home", base.GetBaseUrl()));
    }

    /// <summary>
    /// Same as CleanUp: waits for the background move thread and then forgets it, so a later
    /// continuous move starts a fresh one.
    /// </summary>
    public override void Stop()
    {
        if (this.moveThread != null)
        {
            ThreadHelper.WaitOneMoments(this.moveThread);
            this.moveThread = null;
        }
    }

    /// <summary>
    /// Requests run in the order BuildMoveRequests returns them, with a 100 pause after each, so
    /// speeds are set before movement starts.
    /// </summary>
    public override void StepMove(int X, int Y)
    {
        string[] mas = BuildMoveRequests(X, Y);
        for (int i = 0; i < mas.Length; i++)
        {
            HttpHelper3.ExecuteGetRequest(base.GetCredentials(), mas[i]);
            ThreadHelper.WaitMoments(100);
        }
    }

    protected override void StartContinuousMove(int X, int Y)
    {
        string[] mas = BuildMoveRequests(X, Y);
        // The thread is kept so that Stop or CleanUp can wait for it. The same request list used
        // by StepMove is passed on together with 1500.
        this.moveThread = HttpHelper3.StartCameraRequestInBackground_NoTimeout(
            base.GetCredentials(), mas, 1500, null);
    }

    public override void MoveTo(Point pos, Size bounds)
    {
        HttpHelper3.ExecuteGetRequest(base.GetCredentials(), string.Format(
                "{0}cgi-bin/camctrl.cgi?cam=1&x={1}&y={2}", base.GetBaseUrl(), pos.X, pos.Y));
    }

    /// <summary>
    /// Returns the speed requests followed by the direction requests. Both axes give four URLs, one
    /// axis gives two, and when X and Y are both zero it returns null. Positive X means right,
    /// negative X left, positive Y up and negative Y down.
    /// </summary>
    private string[] BuildMoveRequests(int X, int Y)
    {
        int speedX = 0;
        int speedY = 0;
        if (X != 0)
        {
            // Integer division truncates toward zero. |X| = 100 gives 495/99 = 5, |X| = 50 gives
            // -5/99 = 0, and |X| = 1 gives -5. The sign of X only picks the direction.
            speedX = (10 * Math.Abs(X) - 505) / 99;
        }
        if (Y != 0)
        {
            speedY = (10 * Math.Abs(Y) - 505) / 99;
        }

        int count = 0;
        if (X != 0)
            count++;
        if (Y != 0)
            count++;

        string[] massiv = null;
      if (count == 2)
        {
            // count + count is 4 here: pan speed, tilt speed, then the horizontal and vertical
            // moves.
            massiv = new string[count + count];
            if (X > 0 && Y > 0)
            {
                massiv[0] = string.Format("{0}cgi-bin/camctrl.cgi?speedpan={1}", base.GetBaseUrl(), speedX);
                massiv[1] = string.Format("{0}cgi-bin/camctrl.cgi?speedtilt={1}", base.GetBaseUrl(), speedY);
                massiv[2] = string.Format("{0}cgi-bin/camctrl.cgi?move=right", base.GetBaseUrl());
                massiv[3] = string.Format("{0}cgi-bin/camctrl.cgi?move=up", base.GetBaseUrl());
            }
            else if (X > 0 && Y < 0)
            {
                massiv[0] = string.Format("{0}cgi-bin/camctrl.cgi?speedpan={1}", base.GetBaseUrl(), speedX);
                massiv[1] = string.Format("{0}cgi-bin/camctrl.cgi?speedtilt={1}", base.GetBaseUrl(), speedY);
                massiv[2] = string.Format("{0}cgi-bin/camctrl.cgi?move=right", base.GetBaseUrl());
                massiv[3] = string.Format("{0}cgi-bin/camctrl.cgi?move=down", base.GetBaseUrl());
            }
            else if (X < 0 && Y > 0)
            {
                massiv[0] = string.Format("{0}cgi-bin/camctrl.cgi?speedpan={1}", base.GetBaseUrl(), speedX);
                massiv[1] = string.Format("{0}cgi-bin/camctrl.cgi?speedtilt={1}", base.GetBaseUrl(), speedY);
                massiv[2] = string.Format("{0}cgi-bin/camctrl.cgi?move=left", base.GetBaseUrl());
                massiv[3] = string.Format("{0}cgi-bin/camctrl.cgi?move=up", base.GetBaseUrl());
            }
            else if (X < 0 && Y < 0)
            {
                massiv[0] = string.Format("{0}cgi-bin/camctrl.cgi?speedpan={1}", base.GetBaseUrl(), speedX);
                massiv[1] = string.Format("{0}cgi-bin/camctrl.cgi?speedtilt={1}", base.GetBaseUrl(), speedY);
                massiv[2] = string.Format("{0}cgi-bin/camctrl.cgi?move=left", base.GetBaseUrl());
                massiv[3] = string.Format("{0}cgi-bin/camctrl.cgi?move=down", base.GetBaseUrl());
            }
        }
        if (count == 1)
        {
        // count + count is 2 here: one speed request and then one move request, for whichever axis
        // is nonzero.
        massiv = new string[count + count];
        if (X > 0 && Y == 0)
        {
                massiv[0] = string.Format("{0}cgi-bin/camctrl.cgi?speedpan={1}", base.GetBaseUrl(), speedX);
                massiv[1] = string.Format("{0}cgi-bin/camctrl.cgi?move=right", base.GetBaseUrl());
            }
        else if (X < 0 && Y == 0)
        {
            massiv[0] = string.Format("{0}cgi-bin/camctrl.cgi?speedpan={1}", base.GetBaseUrl(), speedX);
                massiv[1] = string.Format("{0}cgi-bin/camctrl.cgi?move=left", base.GetBaseUrl());
        }
        else if (X == 0 && Y > 0)
        {
            massiv[0] = string.Format("{0}cgi-bin/camctrl.cgi?speedtilt={1}", base.GetBaseUrl(), speedY);
                massiv[1] = string.Format("{0}cgi-bin/camctrl.cgi?move=up", base.GetBaseUrl());
        }
        else if (X == 0 && Y < 0)
        {
            massiv[0] = string.Format("{0}cgi-bin/camctrl.cgi?speedtilt={1}", base.GetBaseUrl(), speedY);
                massiv[1] = string.Format("{0}cgi-bin/camctrl.cgi?move=down", base.GetBaseUrl());
            }
        }
        return massiv;
    }
}
