// The codec code of a D-Link NIPCA audio packet header (big-endian at +28, AudioCodecHeader.cs), as AudioStreamProvider6
// tells its codecs apart. No file lists the codes: S16_LE takes 0x0010, the
// code the built AudioSubStream reads from the same field for its PCM, the others follow in the caller's order.
namespace MideDor.DevCon.DLink.Models.DLink_NIPCA_Series.Audio
{
    public enum DLink_NIPCA_AudioCodecType : ushort
    {
        S16_LE = 0x0010,
        S8,
        U16_LE,
        U8,
        MU_LAW,
        G726,
        AAC,
        A_LAW,
        A_LAW_2
    }
}
