/// <summary>
/// The synchronous sound and video decoder the decoding service hands out (SyncDecodingCluster).
/// </summary>
public interface IAudioDecoder
{
}
