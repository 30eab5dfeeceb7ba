/*
 * Pushes outgoing sound to a device: Start creates a VeldeDorAudioSender and opens its audio
 * channel, each sound frame goes to that sender, and Stop disposes it.
 */
using Gardalor.IpDevices;
using Gardalor.IpDevices.RealTime.Sound;
using Gardalor.RealTimeFrameProviding;

using Gardalor.Frames.Sound;

using Gardalor.IpDevices.Streaming.Sound;

internal class AlarmSubstream : AlarmSubStreamBase
{
    private VeldeDorAudioSender _audioSender;

    public AlarmSubstream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool Start()
    {
        SetDefaultPort(80);
        _audioSender = new VeldeDorAudioSender(conParams, outputSoundCodec);
        return _audioSender.OpenAudioChannel();
    }

    protected override void Stop()
    {
        // Relies on Start having run, since the sender is only created there.
        _audioSender.Dispose();
    }

    protected override void ProcessSoundFrame(RawSoundFrame audioFrame)
    {
        _audioSender.SendSoundFrame(audioFrame);
    }
}
