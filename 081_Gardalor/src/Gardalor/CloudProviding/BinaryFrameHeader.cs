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
    }
}
