// UnEncodeFromULaw, as DuplexAudioSender.2 calls it on its G711Decoder (003's FixedBlockBuffer): the whole 800-byte
// blocks of G.711 sound gathered so far (null before the first is full), which is Decode, as the other version of the
// sender (DuplexAudioSender.cs) calls it at the same step.
public static class G711DecoderNames
{
    public static byte[] UnEncodeFromULaw(this FixedBlockBuffer buffer, byte[] data, int offset, int count)
    {
        return buffer.Decode(data, offset, count);
    }
}
