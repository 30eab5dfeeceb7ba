namespace Gardalor.IpDevices.Util
{
    /// <summary>
    /// One of a camera's video profiles as a driver reads it from the camera: the media path of its stream and its
    /// frame size (the base of the Ubiquiti driver's UbiquitiVideoProfile, which adds the RTSP port). Another class than
    /// the global VideoProfile (number, name, format and size of an NVR's profile).
    /// </summary>
    public class VideoProfile
    {
        public string MediaPath { get; set; }

        public Resolution VideoResolution { get; set; }
    }
}
