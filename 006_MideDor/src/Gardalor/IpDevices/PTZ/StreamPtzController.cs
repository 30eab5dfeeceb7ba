using System;
using System.IO;
using Gardalor.IpDevices.PTZ;

/// <summary>
/// The PTZ of a camera driven over the control connection its stream provider keeps open (CameraStreamProvider6 hands
/// it that connection's control stream). Its commands take the vendor's 12-byte control command of MideDorConnection's
/// login (version 1, the command code, 0, the length 12, a 32-bit argument, little-endian); no file gives a PTZ command,
/// so one code is chosen (PtzCommand, 64), its argument the signed pan, tilt and zoom speeds (-100..100) in its first three
/// bytes, all 0 to stop.
/// </summary>
public class StreamPtzController : PtzControllerBase
{
    private const int PtzCommand = 64;

    private readonly Func<Stream> _getControlStream;

    public StreamPtzController(Func<Stream> getControlStream)
    {
        _getControlStream = getControlStream;
        Capabilities = new PtzCapabilities
        {
            SupportedContiniousMoveDirections = PanTiltDirection.All,
            ContiniousZoomSupports = true
        };
    }

    public override string[] GetPresetsNames()
    {
        return new string[0];
    }

    protected override void MoveContinuous(int panSpeed, int tiltSpeed)
    {
        Send(panSpeed, tiltSpeed, 0);
    }

    protected override void ZoomInContinuous(int speed)
    {
        Send(0, 0, speed);
    }

    protected override void ZoomOutContinuous(int speed)
    {
        Send(0, 0, -speed);
    }

    protected override void ResetPanTilt()
    {
        Send(0, 0, 0);
    }

    protected override void ResetZoom()
    {
        Send(0, 0, 0);
    }

    private void Send(int pan, int tilt, int zoom)
    {
        Stream stream = _getControlStream();
        if (stream == null)
            throw new Basic.Device.Ptz.PtzControllerException("The camera's control connection is not open");

        byte[] command = { 1, 0, PtzCommand, 0, 0, 0, 12, 0, (byte)(sbyte)pan, (byte)(sbyte)tilt, (byte)(sbyte)zoom, 0 };
        lock (stream)
            stream.Write(command, 0, command.Length);
    }
}
