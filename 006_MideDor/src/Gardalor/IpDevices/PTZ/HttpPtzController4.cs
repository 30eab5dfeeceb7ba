using Gardalor.IpDevices.PTZ;

/// <summary>
/// The PTZ of a Qihan camera over its HTTP PTZ port (QihanCamera hands it the channel's port kept under key 5000, the
/// login and the channel id). The camera's PTZ commands are not in the sources, so it offers no movement, zoom or
/// presets: its capabilities are empty.
/// </summary>
public class HttpPtzController4 : PtzControllerBase
{
    public HttpPtzController4(string address, int port, string login, string password, System.Guid channelId)
    {
    }

    public override string[] GetPresetsNames()
    {
        return new string[0];
    }
}
