/*
 * Reads pushed frames from a socket supplied by the owning plugin settings and passes them to the
 * base substream's video and audio processing. SetOwner has to run before Connect, since Connect
 * asks the owner for the socket by connection id.
 */
using System.Net.Sockets;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;

/// <summary>
/// Класс предназначен для отлова пуш видео.
/// </summary>
public class PushFakeDataSubStream : SubStream
{
    private IPluginSettings _owner;
    private Socket _tempSocket;
    private FrameReader _streameReader;

    public PushFakeDataSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    internal void SetOwner(IPluginSettings owner)
    {
        _owner = owner;
    }

    protected override bool Connect()
    {
        // Without a prior SetOwner, _owner is null and this call throws NullReferenceException.
        _tempSocket = _owner.GetFakeDataStream(ConParams.Id.ToString(), 0);
        NetworkStream networkStream = new NetworkStream(_tempSocket);
        _streameReader = new FrameReader(networkStream, new ResponseErrorState(), new FrameStore());

        return true;
    }

    protected override void ShutdownStream()
    {
        if (_owner != null)
        {
            _owner.CleanupFakeDataStream(_tempSocket);
        }
    }

    protected override void ReceiveFrames()
    {
        // The loop has no exit condition; it ends only when GetNextFrame or a cast throws, or when
        // the thread is stopped from outside.
        while (true)
        {
            RawFrameWrapper frameWrap = (RawFrameWrapper)_streameReader.GetNextFrame(); // можем зависнуть на этом
            // Each frame's timestamp is overwritten with the current UTC time, and the received
            // time gets the same value.
            frameWrap.TimeStamp = System.DateTime.UtcNow;
            frameWrap.ReceivedTime = frameWrap.TimeStamp;

            if (frameWrap.IsVideoFrame())
            {
                ProcessVideoFrame((Gardalor.Frames.Video.RawVideoFrame)frameWrap.Frame);
            }

            if (frameWrap.IsSoundFrame)
            {
                ProcessAudioFrame((RawSoundFrame)frameWrap.Frame);
            }
        }
    }

    protected override string GetFakeStreamName()
    {
        return "push channel";
    }
}
