namespace Gardalor.IpDevices
{
    /// <summary>
    /// The camera service of one channel (CameraStreamProvider and the proxy services): it starts and stops the
    /// channel's streams, hands each received frame on (NewRawFrame) and is released with the channel.
    /// </summary>
    public interface ICameraServiceProvider
    {
        void StartStream(ChannelStreamTypes channelStreamType);

        void StopStream(ChannelStreamTypes channelStreamType);

        void Release();

        event NewRawFrameEventHandler NewRawFrame;

        /// <summary>Plays a sound frame on the device (the sound going to the camera).</summary>
        void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame);

        PTZ.IPtzController GetPtzController();

        IO.IDigitalOutputsController GetDigitalOutputsController();
    }
}
