/*
 * I/O kind passed to the produce and destroy callbacks; value 1 is not defined.
 */
namespace SymeZo.Hls.FFmpeg.Interop
{
    enum IoType
    {
        Misc = 0,
        Chunk = 2,
        Playlist = 3
    }
}
