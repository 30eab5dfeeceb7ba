namespace MideDor.DevCon.MicroDigital.Video
{
    /// <summary>
    /// The frame type, the first byte of the 50-byte header before each frame of the MicroDigital fwstream.cgi stream
    /// (FrameHeader6). Nothing gives the device's byte values: they are taken in the order the readers name them.
    /// </summary>
    public enum JesType : byte
    {
        H264 = 0,
        MJPEG = 1,
        G711 = 2,
    }
}
