using Gardalor.RealTimeFrameProviding;

// The iPro camera session that IProRtspFrameProvider (IProRtspFrameProvider.cs) holds (not named RtspSessionHandler, as
// 081 declares another class of that name): the UID the camera hands out at /cgi-bin/getuid (the request of its sister
// AudioInControl.cs), which the stream publishes for AudioOutControl.cs, and the panoramic mode through the built iPro
// CommonCameraCommands, whose slot the session releases on closing.
internal class IProRtspSession
{
    private readonly ConnectionParameters conParams;
    private readonly CommonCameraCommands commands;
    private bool panoramicModeChanged;

    public IProRtspSession(ConnectionParameters conParams)
    {
        this.conParams = conParams;
        commands = new CommonCameraCommands(conParams);
    }

    /// <summary>The UID of the camera's "UID=..." answer; empty when the answer carries none.</summary>
    public string GetSessionId()
    {
        string response = HttpRequestExecutor.ExecuteGetRequest(new CgiWebClient(), conParams, "/cgi-bin/getuid?FILE=1&vcodec=jpeg");
        return TextParser.GetFieldValue(response, "UID", new[] { '=' }, new[] { '\r', '\n', '&' }).Trim();
    }

    public void ChangePanoramicMode(PanoramicMode panoramicMode)
    {
        commands.ChangePanoramicMode(panoramicMode);
        panoramicModeChanged = true;
    }

    /// <summary>Releases the panoramic-mode slot this session took, so later mode changes for the camera go through.</summary>
    public void CloseSession()
    {
        if (panoramicModeChanged)
        {
            commands.DecrementUsage();
            panoramicModeChanged = false;
        }
    }
}
