using System;
using System.IO;
using Gardalor.IpDevices.PTZ;

/// <summary>
/// The PTZ of a camera driven over the control connection its stream provider keeps open (CameraStreamProvider6 hands
/// it that connection's control stream). The camera's PTZ commands are not in the sources, so it offers no movement,
/// zoom or presets: its capabilities are empty.
/// </summary>
public class StreamPtzController : PtzControllerBase
{
    private readonly Func<Stream> _getControlStream;

    public StreamPtzController(Func<Stream> getControlStream)
    {
        _getControlStream = getControlStream;
        Capabilities = new PtzCapabilities();
    }

    public override string[] GetPresetsNames()
    {
        return new string[0];
    }
}
