namespace Gardalor.IpDevices.Registration
{
    public partial class CameraService
    {
        /// <summary>The camera's sound source a plug-in hands over (006 ThreeDEyesPlugin); nothing reads it.</summary>
        public AudioFrameSource AudioSource { get; set; }
    }
}
