/*
 * Connects the sound-queue stream base to a BvtClient. Opening logs in and opens a talk channel,
 * each queued sound frame is forwarded to the client, and clearing sources closes its socket.
 */
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

class BvtVideoStream : SoundQueueStreamBase    
{
    private readonly BvtClient _ptzCommands;

    public BvtVideoStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _ptzCommands = new BvtClient(conParams);
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {            
        // Login failure yields false; OpenTalk runs only after a successful session.
        if (!_ptzCommands.OpenSession())
        {
            return false;
        }

        _ptzCommands.OpenTalk();

        return true;
    }

    protected override void ClearSources()
    {            
        _ptzCommands.CloseSocket();
    }

    protected override void ProcessSoundFrame(RawSoundFrame frame)
    {
        _ptzCommands.SendSoundFrame(frame);
    }
}
