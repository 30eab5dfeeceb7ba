/*
 * String keys for the PTZ and RTSP port names and comments, where each value is its constant's
 * name without the Key suffix.
 */
namespace Basic
{
    public static class PortNames
    {
        public const string PtzPortNameKey = "PtzPortName";
        public const string PtzPortCommentKey = "PtzPortComment";
        public const string RtspPortNameKey = "RtspPortName";
        public const string RtspPortCommentKey = "RtspPortComment";
    }
}
