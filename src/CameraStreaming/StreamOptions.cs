/*
 * Holds the main and sub stream indexes, defaulting to 1 and 2, plus a stream type.
 */
using System;

namespace CameraStreaming
{
    public class StreamOptions
    {
        public Byte MainStreamIndex = 1;
        public Byte SubStreamIndex = 2;

        public MideDor.DevCon.Apexis.Video.ApStreamType StreamType;
    }
}
