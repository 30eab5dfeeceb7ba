/// <summary>
/// The common base of the frames the decoding code handles (DecodableFrame and the frames derived from it).
/// </summary>
public abstract class FrameBase
{
}
