/// <summary>
/// Decoder that needs no initialization and whose release does nothing.
/// </summary>
public class NullFrameDecoder : DecoderBase
{
	public NullFrameDecoder()
	{
	}

	public override bool NeedsInitialization
	{
		get { return false; }
	}

	public override void ReleaseDecoder()
	{
	}
}
