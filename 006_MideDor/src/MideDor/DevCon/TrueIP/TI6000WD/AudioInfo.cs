/// <summary>
/// The audio ends of one TI-6000WD call: the port the station receives audio on (from its Call.Invite), and the
/// two ports the invite response names (audio-send, audio-receive), which MediaChannel.Start fills in.
/// </summary>
internal class AudioInfo
{
    public int _StationPort;
    public int _ClientAudio;
    public int _RemoteAudio;

    public AudioInfo(int stationPort, int clientAudio, int remoteAudio)
    {
        _StationPort = stationPort;
        _ClientAudio = clientAudio;
        _RemoteAudio = remoteAudio;
    }
}
