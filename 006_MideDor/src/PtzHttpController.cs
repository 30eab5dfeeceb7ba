using System;
using System.Threading;
using Gardalor.IpDevices.PTZ;
using Basic;
using Basic.Device.Ptz;


/// <summary>
/// Turns pan, tilt, zoom and focus commands into HTTP GET requests on the device's httpapi/SendPTZ
/// endpoint, each URL built from GetBaseUrl() and sent with GetCredential(). Step, preset, home,
/// stop and autofocus commands send one request per call. Continuous commands share a single
/// repeating-request thread: the first call starts it with moveTask, and later calls only swap the
/// URLs it sends. Stop and CleanUp abort that thread and clear moveThread, so the next continuous
/// command starts a fresh one. All speeds pass through the same (10 + |speed|) / 11 scaling.
/// </summary>
public class PtzHttpController : PtzDeviceBase
{
    /// <summary>
    /// Non-null while a continuous command is running; it and moveTask are assigned together, so
    /// moveTask is set whenever this is.
    /// </summary>
    private Thread moveThread;
    private RepeatingRequest moveTask;

    public PtzHttpController( string url, string username, string password )
        : base( url, username, password )
    {
        SetTimeout( 20 );
    }

    /// <summary>
    /// Declares zoom, auto and manual focus, continuous zoom and focus, the home position, and the
    /// step directions listed in the last flag set.
    /// </summary>
    public override void ApplyCapabilities()
    {
        Available.ZoomSupports = Available.AutoFocusSupports = Available.ManualFocusSupports = true;
        Available.ContiniousZoomSupports = true;
        Available.HomePositionSupports = true;
        Available.ContiniousFocusSupports = true;
        Available.SupportedStepMoveDirections = PanTiltDirection.Left | PanTiltDirection.Right | PanTiltDirection.Up | PanTiltDirection.Down | PanTiltDirection.UpDown | PanTiltDirection.UpLeftDownRight | PanTiltDirection.LeftRight | PanTiltDirection.UpRightDownLeft;
    }

    /// <summary>
    /// Only aborts the repeating thread; unlike Stop, it sends no stop request to the camera.
    /// </summary>
    public override void CleanUp()
    {
        if (moveThread != null)
        {
            ThreadHelper.AbortThread( moveThread );
            moveThread = null;
        }
    }

    public override string[] GetPresetsNames()
    {
        return presetNames;
    }

    /// <summary>
    /// Sends the preset's name from presetNames, not its number; an index outside that array throws
    /// before any request is made.
    /// </summary>
    public override void SetPresetPosition( int pPresetIndex)
    {
        HttpHelper.GetRequest( GetCredential( ), string.Format( "{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_PRESETGOTO={1}", GetBaseUrl( ), presetNames[ pPresetIndex ] ) );
    }

    public override void GoHome()
    {
        HttpHelper.GetRequest( GetCredential( ), string.Format( "{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=home", GetBaseUrl( ) ) );
    }

    /// <summary>
    /// The repeating thread is aborted before the stop request so it cannot send another move after
    /// the camera has been told to stop.
    /// </summary>
    public override void Stop()
    {
        if (moveThread != null)
        {
            ThreadHelper.AbortThread( moveThread );
            moveThread = null;
        }

        HttpHelper.GetRequest( GetCredential( ), string.Format( "{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=stop", GetBaseUrl( ) ) );
    }

    /// <summary>
    /// Sends the built move URL once; with both speeds zero that entry is null.
    /// </summary>
    public override void StepMove( int pXSpeed, int pYSpeed )
    {
        string[] urls = BuildMoveUrls( pXSpeed, pYSpeed);

        HttpHelper.GetRequest( GetCredential( ), urls[ 0 ] );
    }

    public override void ContiniousMove( int pXSpeed, int pYSpeed )
    {
        string[] urls = BuildMoveUrls(pXSpeed, pYSpeed);

        // The first continuous call starts the shared thread; later ones, even for zoom or focus,
        // replace its URLs under SyncRoot so the same thread switches to the new command.
        if (moveThread == null)
        {
            moveTask = new RepeatingRequest(GetCredential(), urls);
            moveThread = HttpHelper.StartRepeatingRequest( moveTask );
        }
        else
        {
            lock (moveTask.SyncRoot)
            {
                moveTask.Urls = urls;
            }
        }
    }

    /// <summary>
    /// Same start-or-swap pattern as ContiniousMove, so zooming while a move runs replaces the move
    /// rather than adding to it.
    /// </summary>
    public override void ContiniousZoomIn( int pSpeed )
    {
        string[] urls = BuildZoomUrls(pSpeed, ZoomAction.In);

        if ( moveThread == null )
        {
            moveTask = new RepeatingRequest( GetCredential( ), urls );
            moveThread = HttpHelper.StartRepeatingRequest( moveTask );
        }
        else
        {
            lock (moveTask.SyncRoot)
            {
                moveTask.Urls = urls;
            }
        }
    }

    public override void ContiniousZoomOut( int pSpeed )
    {
        string[] urls = BuildZoomUrls(pSpeed, ZoomAction.Out);

        if (moveThread == null)
        {
            moveTask = new RepeatingRequest(GetCredential(), urls);
            moveThread = HttpHelper.StartRepeatingRequest( moveTask );
        }
        else
        {
            lock (moveTask.SyncRoot)
            {
                moveTask.Urls = urls;
            }
        }
    }

    public override void SetAutoFocus()
    {
        HttpHelper.GetRequest( GetCredential( ), string.Format( "{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_FOCUSAUTO=1", GetBaseUrl( ) ) );
    }

    /// <summary>
    /// Follows the start-or-swap pattern; Near and Far differ only in the FocusAction passed to
    /// BuildFocusUrls.
    /// </summary>
    public override void ContiniousFocusFar( int pSpeed )
    {
        string[] urls = BuildFocusUrls(pSpeed, FocusAction.Far);

        if (moveThread == null)
        {
            moveTask = new RepeatingRequest(GetCredential(), urls);
            moveThread = HttpHelper.StartRepeatingRequest( moveTask );
        }
        else
        {
            lock (moveTask.SyncRoot)
            {
                moveTask.Urls = urls;
            }
        }
    }

    public override void ContiniousFocusNear( int pSpeed )
    {
        string[] urls = BuildFocusUrls(pSpeed, FocusAction.Near);
        
        if (moveThread == null)
        {
            moveTask = new RepeatingRequest(GetCredential(), urls);
            moveThread = HttpHelper.StartRepeatingRequest( moveTask );
        }
        else
        {
            lock (moveTask.SyncRoot)
            {
                moveTask.Urls = urls;
            }
        }
    }

    /// <summary>
    /// Maps signed speeds to one URL: positive x means right and positive y means up, the signs
    /// pick the direction word and the magnitudes become the speeds.
    /// </summary>
    private string[] BuildMoveUrls( int pXSpeed, int pYSpeed)
    {
        var xSpeed = 0;
        var ySpeed = 0;

        if (pXSpeed != 0)
        {
            // Integer scaling rounds |speed|/11 up: 1 through 11 give 1, 12 gives 2, 100 gives 10.
            xSpeed = (10 + Math.Abs(pXSpeed)) / 11;
        }

        if (pYSpeed != 0)
        {
            ySpeed = (10 + Math.Abs(pYSpeed)) / 11;
        }

        string[] urls = new string[1];

        // Diagonals send both speeds and pure axes send only one; when both inputs are zero no
        // branch matches and urls[0] stays null.
        if (pXSpeed > 0 && pYSpeed > 0)
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightup,{1},{2}&PTZ_TIMEOUT=100", GetBaseUrl(), xSpeed, ySpeed);
        }
        else if (pXSpeed > 0 && pYSpeed < 0)
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightdown,{1},{2}&PTZ_TIMEOUT=100", GetBaseUrl(), xSpeed, ySpeed);
        }
        else if (pXSpeed < 0 && pYSpeed > 0)
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftup,{1},{2}&PTZ_TIMEOUT=100", GetBaseUrl(), xSpeed, ySpeed);
        }
        else if (pXSpeed < 0 && pYSpeed < 0)
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=leftdown,{1},{2}&PTZ_TIMEOUT=100", GetBaseUrl(), xSpeed, ySpeed);
        }
        else if (pXSpeed > 0 && pYSpeed == 0)
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=right,{1}&PTZ_TIMEOUT=100", GetBaseUrl(), xSpeed);
        }
        else if (pXSpeed < 0 && pYSpeed == 0)
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=left,{1}&PTZ_TIMEOUT=100", GetBaseUrl(), xSpeed);
        }
        else if (pXSpeed == 0 && pYSpeed > 0)
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=up,{1}&PTZ_TIMEOUT=100", GetBaseUrl(), ySpeed);
        }
        else if (pXSpeed == 0 && pYSpeed < 0)
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=down,{1}&PTZ_TIMEOUT=100", GetBaseUrl(), ySpeed);
        }

        return urls;
    }

    /// <summary>
    /// Unlike BuildMoveUrls, a zero speed is not special-cased and yields speed 0 in the URL, since
    /// 10 / 11 is 0.
    /// </summary>
    private string[] BuildZoomUrls(int pSpeed, ZoomAction zoomAction)
    {
        var speed = (10 + Math.Abs(pSpeed)) / 11;

        string[] urls = new string[1];

        if (zoomAction == ZoomAction.In)
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomin,{1}&PTZ_TIMEOUT=100", GetBaseUrl(), speed);
        }
        else
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=zoomout,{1}&PTZ_TIMEOUT=100", GetBaseUrl(), speed);
        }

        return urls;
    }

    /// <summary>
    /// Any FocusAction other than Near builds the focusfar request.
    /// </summary>
    private string[] BuildFocusUrls(int pSpeed, FocusAction focusAction)
    {
        var speed = (10 + Math.Abs(pSpeed)) / 11;

        string[] urls = new string[1];
        
        if (focusAction == FocusAction.Near)
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusnear,{1}&PTZ_TIMEOUT=100", GetBaseUrl(), speed);
        }
        else
        {
            urls[0] = string.Format("{0}httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=focusfar,{1}&PTZ_TIMEOUT=100", GetBaseUrl(), speed);
        }

        return urls;
    }
}
