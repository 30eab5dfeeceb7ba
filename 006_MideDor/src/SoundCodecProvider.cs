using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// 006 MelradexPlugin.cs maps the Neyro series' sound to it and asks it for the codec of the sound sent to the camera. The
/// sound of the camera's RTSP session, found through the camera's param.fcgi as the built CameraSubStream (the Neyro
/// series' video, its nvc-cgi sister) finds it; the codec sent to it is 8 kHz 16-bit mono PCM, the sound the vendor's B2
/// drivers (006 FullStreamCam.*ForIpmCamera.cs) take from its cameras (no file gives a codec query of the camera).
/// </summary>
internal class SoundCodecProvider : CameraSubStream
{
    public SoundCodecProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    public static OutputSoundCodec GetOutputSoundCodec(ConnectionParameters conParams)
    {
        return new PCMOutputSoundCodec(8000, 16, 1, 0);
    }
}
