using System;

namespace Gardalor.CloudProviding
{
    /// <summary>
    /// A binary frame (BinaryFrame) as its readers use it.
    /// </summary>
    public interface IBinaryFrame
    {
        BinaryFrameHeader BinaryFrameHeader { get; }

        byte[] BinaryFrameData { get; }
    }

    /// <summary>
    /// The JSON header of a binary frame: the sender's user name and password hash, and the camera the frame is of.
    /// </summary>
    [Serializable]
    public class BinaryFrameHeader
    {
        public string Usr { get; set; }

        public string PwdH { get; set; }

        public Guid ChannelId { get; set; }

        /// <summary>The stream of the camera the frame is of (video, audio, sound).</summary>
        public Gardalor.IpDevices.ChannelStreamTypes ChannelStreamType { get; set; }

        /// <summary>The frame's encoding by name ("H264", "MJPEG", "HevcI", "MxPegI", ...).</summary>
        public string EncodingFormat { get; set; }

        /// <summary>The sound of an audio frame: its sample rate and channel count.</summary>
        public AudioCodecParameters AudioCodecParameters { get; set; }
    }

    /// <summary>
    /// The sample rate and channel count of the sound a binary frame carries.
    /// </summary>
    [Serializable]
    public class AudioCodecParameters
    {
        public int SamplesRate { get; set; }

        public int ChannelsCount { get; set; }
    }

    /// <summary>
    /// Takes the frames of cameras outside this server that a client sends in binary web-socket messages; the
    /// plug-ins' channels of those cameras take them out (the latest of each camera) by the camera's id.
    /// </summary>
    public interface IExternalBinaryFramesProvider
    {
        void AddFrame(BinaryFrame frame);

        void RemoveCamera(Guid cameraId);

        /// <summary>Takes the camera's latest frame not yet taken; null when none came since.</summary>
        BinaryFrame GetFrameOrDefault(Guid cameraId);
    }
}
