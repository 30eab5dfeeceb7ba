using System.Runtime.InteropServices;

namespace Gardalor.Sound
{
    /// <summary>
    /// The AU-header field sizes (in bits) an SDP announces for AAC carried in RTP (RFC 3640); the native codec reads
    /// them in this field order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AACSDPFields
    {
        public int sizeLength;
        public int indexLength;
        public int indexDeltaLength;
    }
}
