namespace Basic.Parsing.ContentLevel.AviParser
{
    /// <summary>
    /// What the native AVI reader's calls return (stubs/McLibav/McLibavAvi.c gives the same numbers).
    /// </summary>
    public enum Status
    {
        Error = -1,
        Success = 0,
        EndOfFile = 1,
        WrongSearhTime = 2,
        SeekingFailed = 3
    }

    /// <summary>The codec of an AVI file's video stream, as AviFile reports it.</summary>
    public enum VideoCodec
    {
        AvCodecIdNone,
        AvCodecIdMpeg4,
        AvCodecIdH264
    }
}
