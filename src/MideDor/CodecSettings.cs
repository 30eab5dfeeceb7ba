/*
 * Holds the stream type and the codec, stream and profile names that describe a stream; the
 * constructor sets CodecNames to the G7221 and G729A enum names joined with no separator.
 */
using MideDor.DevCon.DLink.Models.DLink_3420_66xxCam.Video;

namespace MideDor
{
    /// <summary>
    /// Описание SDP
    /// </summary>
    public class CodecSettings
    {
        public MideDor.DevCon.DLink.Models.DLink_3420_66xxCam.Video.VcmStreamType  StreamType;
        public string VideoCodecName;
        public string AudioCodecName;
        public string StreamName;
        public string ProfileName;
        public string CodecNames;

        public CodecSettings()
        {
            CodecNames = VcmType.G7221.ToString() + VcmType.G729A.ToString();
        }
    }
}
