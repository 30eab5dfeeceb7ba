/*
 * Controls a camera's pan, tilt, zoom and focus by sending GET requests with query strings to one
 * CGI path. Each command picks a numeric control code, passes the absolute input speed through one
 * shared PtzAxisRange and rounds the result. It then issues the request with the inherited HTTP
 * transport and connection parameters. Presets are numbered from one on the device, so recall
 * shifts the zero-based index and the name list follows the same numbering.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;

class HoneywellPtzWorker : PtzDeviceBase
{
    private const int MinSpeed = 1;
    private const int MaxSpeed = 63;

    /// <summary>
    /// Shared by moves, zoom and focus; callers pass absolute values, so a negative speed converts
    /// the same as its positive value.
    /// </summary>
    private readonly PtzAxisRange _transformator = new PtzAxisRange(100, 1, 21, 1);


    public HoneywellPtzWorker(ConnectionParameters conParams) : base(conParams) { }


    /// <summary>
    /// Advertises only focus and zoom, which matches the continuous commands this class overrides;
    /// it has no iris commands.
    /// </summary>
    public override void ApplyCapabilities()
    {
        Capabilities.ContiniousFocusSupports = Capabilities.ManualFocusSupports = true;
        Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports = true;
    }


    public override void ContiniousMove(int x, int y)
    {
        var dir = DirectionResolver.GetDirection(x,y);
        // Both axes are converted even though pure moves use only one of them.
        var absX = (int)Math.Round(_transformator.GetOutgoingSpeed(Math.Abs(x)));
        var absY = (int)Math.Round(_transformator.GetOutgoingSpeed(Math.Abs(y)));

        // If the direction matches none of the eight cases, buttonCode stays 0, so the request
        // carries control 0, the code Stop also sends, but with the computed speed.
        int speed = 0;
        int buttonCode = 0;

        // Pure horizontal moves take their speed from the X magnitude and pure vertical moves from
        // Y.
        if (dir == PtzMoveDirection.Right)
        {
            buttonCode = 1;
            speed = absX;
        }
        else if (dir == PtzMoveDirection.Left)
        {
            buttonCode = 2;
            speed = absX;
        }
        else if (dir == PtzMoveDirection.Up)
        {
            buttonCode = 3;
            speed = absY;
        }
        else if (dir == PtzMoveDirection.Down)
        {
            buttonCode = 4;
            speed = absY;
        }
        else 
        {
            // Diagonals use the faster converted axis: absX 7 and absY 3 on UpRight send control 5
            // with speed 7.
            speed = Math.Max(absX, absY);

            if (dir == PtzMoveDirection.UpRight)
            {
                buttonCode = 5;
            }
            else if (dir == PtzMoveDirection.DownRight)
            {
                buttonCode = 6;
            }
            else if (dir == PtzMoveDirection.UpLeft)
            {
                buttonCode = 7;
            }
            else if (dir == PtzMoveDirection.DownLeft)
            {
                buttonCode = 8;
            }
        } 

        HttpRequestExecutor.ExecuteGetRequest(HttpTransport, ConParams, String.Format("/vb.htm?control={0}&speed={1}&point=0", buttonCode, speed));
    }


    public override void Stop()
    {
        // Stop sends control 0 with zero speed and point, whichever motion is running.
        HttpRequestExecutor.ExecuteGetRequest(HttpTransport, ConParams, "/vb.htm?control=0&speed=0&point=0");
    }

    
    public override void SetPresetPosition(int index)
    {
        // Index 0 becomes point 1; control 15 and speed 34 are the same for every recall.
        HttpRequestExecutor.ExecuteGetRequest(HttpTransport, ConParams, String.Format("/vb.htm?control=15&speed=34&point={0}", index + 1));
    }


    public override string[] GetPresetsNames()
    {
        // Builds 64 names, Preset 1 to Preset 64, on every call; name i pairs with point i+1 sent
        // by SetPresetPosition.
        string[] names = new string[64];

        for(int i = 0; i < 64; i++)
        {
            names[i] = "Preset " + (i + 1);
        }

        return names;
    }
   
    public override void ContiniousZoomIn(int speed)
    {
        // Zoom and focus requests differ only in control code, 9 through 12, and always send point
        // 0.
        int realSpeed = (int)Math.Round(_transformator.GetOutgoingSpeed(Math.Abs(speed)));
        HttpRequestExecutor.ExecuteGetRequest(HttpTransport, ConParams, String.Format("/vb.htm?control=9&speed={0}&point=0", realSpeed));
    }

    public override void ContiniousZoomOut(int speed)
    {
        int realSpeed = (int)Math.Round(_transformator.GetOutgoingSpeed(Math.Abs(speed)));
        HttpRequestExecutor.ExecuteGetRequest(HttpTransport, ConParams, String.Format("/vb.htm?control=10&speed={0}&point=0", realSpeed));
    }
    
    public override void ContiniousFocusNear(int speed)
    {
        int realSpeed = (int)Math.Round(_transformator.GetOutgoingSpeed(Math.Abs(speed)));
        HttpRequestExecutor.ExecuteGetRequest(HttpTransport, ConParams, String.Format("/vb.htm?control=11&speed={0}&point=0", realSpeed));
    }

    public override void ContiniousFocusFar(int speed)
    {
        int realSpeed = (int)Math.Round(_transformator.GetOutgoingSpeed(Math.Abs(speed)));
        HttpRequestExecutor.ExecuteGetRequest(HttpTransport, ConParams, String.Format("/vb.htm?control=12&speed={0}&point=0", realSpeed));
    }
}
