/// <summary>
/// Adds an abstract decoder class that derives from VideoDecoderBase2 without adding any members.
/// </summary>
public abstract class ExtendedDecoderBase : VideoDecoderBase2
{
}
