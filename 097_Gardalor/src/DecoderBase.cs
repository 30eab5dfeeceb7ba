///<summary>
/// Class DecoderBase implements base decoder class.
///</summary>
public abstract class DecoderBase : ScaledFrameDecoder
{
}
