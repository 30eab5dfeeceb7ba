using Gardalor;

internal class H264VideoSource : FrameAssembler3
{
	public H264VideoSource(Gardalor.IBytesMemoryManager mas)
		: base(mas)
	{
	}

	protected override Delimiters CreateFrameParser()
	{
		var frameParser = new H264FrameParser(ReferencedBytes);
		return frameParser;
	}
}

public class H264FrameParser : Delimiters
{
	private const int ExcludedMode = 6;
	public H264FrameParser (Gardalor.IBytesMemoryManager mas):base(mas,null)
	{
	}

	/// <summary>
	/// Frames of mode 6 are rejected even when the base parser would accept them.
	/// </summary>
	protected override bool IsFrameAccepted(int mode)
	{
		return base.IsFrameAccepted(mode) && mode != ExcludedMode;
	}
}
