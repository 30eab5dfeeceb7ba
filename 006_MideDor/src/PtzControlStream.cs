/*
 * Camera stream that declares zoom and focus support and turns each zoom or focus request into a
 * PTZ command. Each override stores its direction in CurrentDirection and then passes that same
 * value to SendPtzCommand together with UInt16.MaxValue (65535), whatever speed is passed in.
 */
using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// 4g/WiFi камера с вебPtz интерфейсом и ptz полем зрения трансфокатор
/// </summary>
public class PtzControlStream : CameraStreamBase7
{
    public PtzControlStream(Func<System.IO.Stream> getDataStream, Func<string> getSessionId, ConnectionParameters conParams) : base(getDataStream, getSessionId, conParams)
    {
        // Chained assignment sets both zoom flags to true, and the next statement does the same
        // for both focus flags.
        PtzCapabilities2.ZoomSupports = PtzCapabilities2.ContiniousZoomSupports = true;

        PtzCapabilities2.ContiniousFocusSupports = PtzCapabilities2.ManualFocusSupports = true;
    }

    protected override void PtzZoomTele(int speed)
    {
        CurrentDirection = 
            MideDor.DevCon.NoviCAM.Models.PTZ.PtzDirections.ZoomTile;
        // CurrentDirection is set before the call so the command carries the stored direction and
        // the direction stays recorded afterward.
        SendPtzCommand(UInt16.MaxValue, CurrentDirection);
    }

    protected override void PtzZoomWide(int speed)
    {
        CurrentDirection = 
            MideDor.DevCon.NoviCAM.Models.PTZ.PtzDirections.ZoomWide;
        SendPtzCommand(UInt16.MaxValue, CurrentDirection);
    }

    protected override void PtzFocusFar(int speed)
    {
        CurrentDirection = 
            MideDor.DevCon.NoviCAM.Models.PTZ.PtzDirections.FocusFar;
        SendPtzCommand(UInt16.MaxValue, CurrentDirection);
    }

    protected override void PtzFocusNear(int speed)
    {
        CurrentDirection =
            MideDor.DevCon.NoviCAM.Models.PTZ.PtzDirections.FocusNear;
        SendPtzCommand(UInt16.MaxValue, CurrentDirection);
    }

    protected override int ZoomSpeedLevels { get { return 4; } }

    protected override int FocusSpeedLevels { get { return 1; } }
}
