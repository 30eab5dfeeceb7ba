/// <summary>
/// Two-way audio channel whose only change from TwoWayAudioChannel is the ISAPI channels path,
/// which all of the base's requests start from.
/// </summary>
public class IsapiTwoWayAudioChannel : TwoWayAudioChannel
{
    public IsapiTwoWayAudioChannel(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
    {
    }

    public override string AudioChannelsPath => "/ISAPI/System/TwoWayAudio/channels";
}
