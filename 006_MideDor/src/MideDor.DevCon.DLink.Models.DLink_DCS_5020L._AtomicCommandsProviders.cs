/*
 * Filters H.264 slice types during frame assembly: H264VideoSource builds an H264FrameParser,
 * which accepts only the slice types its base accepts, minus mode 6.
 */
using Gardalor;

internal class H264VideoSource : FrameAssembler3
{
	public H264VideoSource(Gardalor.IBytesMemoryManager mas)
		: base(mas)
	{
	}

	protected override H264FrameBuilder CreateH264Decoder(bool useNalUnitValidation)
	{
		var frameParser = new H264FrameParser(MemoryManager);
		return frameParser;
	}
}

public class H264FrameParser : H264FrameBuilder
{
	private const int ExcludedMode = 6;
	public H264FrameParser (Gardalor.IBytesMemoryManager mas):base(mas)
	{
	}

	protected override bool IsValidSliceType(int mode)
	{
		return base.IsValidSliceType(mode) && mode != ExcludedMode;
	}
}
