/// <summary>
/// A decoded frame as distributors hand it to their subscribers (ReferencedFrame, DirectViewFrame and
/// DecodedFrameReference implement it).
/// </summary>
public interface IDecodedFrame
{
}
