/*
 * Sends outgoing sound to the device over the BVT control connection. Opening the stream connects,
 * logs in and opens a talk session, each sound frame is then written to that connection, and
 * clearing the sources disconnects it.
 */
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

internal class BvtLiveStream : AudioStreamBase
{
    private readonly BvtProtocolClient _melnonexControl;
    public BvtLiveStream(ConnectionParameters conParams, SubStreamParameters subParams): 
        base(conParams, subParams)
    {
        _melnonexControl = new BvtProtocolClient(conParams);
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // Connect returns false only when login fails, and in that case no talk session is opened.
        if (!_melnonexControl.Connect())
        {
            return false;
        }

        _melnonexControl.OpenTalk();
        return true;
    }

    protected override void ClearSources()
    {
        _melnonexControl.Disconnect();
    }

    protected override void ProcessSoundFrame(RawSoundFrame frame)
    {
        _melnonexControl.SendSoundFrame(frame);
    }
}
