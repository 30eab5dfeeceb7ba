/*
 * Marks a stream as video or sound; the explicit values fix its integer encoding.
 */
namespace SymeZo.Hls.FFmpeg.Interop
{
    enum HlsStreamType
    {
        Video = 0,
        Sound = 1
    }
}
