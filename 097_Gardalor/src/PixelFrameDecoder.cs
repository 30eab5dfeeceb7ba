/// <summary>
/// Decodes YUV420 video frames through two registered handlers, one for the default preset and one
/// for the partial mode, built the same way as in FlagFrameDecoder. Before each decode, the context
/// is configured from the public FrameBytes field, so that field supplies the header every decode
/// uses.
/// </summary>
internal class PixelFrameDecoder : AbstractFrameDecoder
{
	private static DecodingRequirement defaultRequirement;

	private static DecodingRequirement partlyRequirement;

	public byte[] FrameBytes;

	static PixelFrameDecoder()
	{
		QuabeTec.DecodingSystem.FrameDecodings[] array = new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			PartlyDecodingSettings.PartlyDecodingMode
		};
		QuabeTec.DecodingSystem.FrameDecodings[] array2 = new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			PartlyDecodingSettings.PartlyDecodingMode
		};
		defaultRequirement = new DecodingRequirement(DecodingPresets.Default, array, array2);
		array = new QuabeTec.DecodingSystem.FrameDecodings[0];
		array2 = new QuabeTec.DecodingSystem.FrameDecodings[0];
		partlyRequirement = new DecodingRequirement(PartlyDecodingSettings.PartlyDecodingMode, array, array2);
	}

	public PixelFrameDecoder(Gardalor.IReferencedBytes bytes)
		: base(bytes)
	{
		RegisterHandler(defaultRequirement, DecodePrimary);
		RegisterHandler(partlyRequirement, DecodeSecondary);
	}

	public override bool UsesFirstSetup
	{
		get
		{
			return IsSetupUsed(PartlyDecodingSettings.PartlyDecodingMode);
		}
	}

	public override bool IsDecodingAvailable()
	{
		return this.IsModeAvailable(PartlyDecodingSettings.PartlyDecodingMode);
	}

	private bool DecodePrimary(DecodeContext context)
	{
		DecodeContext2 decodeContext = (DecodeContext2)context;
		// Configuration runs before every decode, so a change to FrameBytes takes effect on the
		// next frame. The decoded flag is a discarded local here, unlike FlagFrameDecoder, which
		// keeps it.
		EnsureConfigured(decodeContext);
		bool flag = false;
		return TryDecodeFrame(decodeContext, true, true, ref flag);
	}

	private bool DecodeSecondary(DecodeContext context)
	{
		DecodeContext2 decodeContext = (DecodeContext2)context;
		EnsureConfigured(decodeContext);
		bool flag = false;
		// This differs from DecodePrimary only by passing false as the third argument.
		return TryDecodeFrame(decodeContext, true, false, ref flag);
	}

	private void EnsureConfigured(DecodeContext2 context)
	{
		// Configure is skipped when the context already holds an identical header, so repeated
		// frames with the same FrameBytes avoid reconfiguration.
		if (!context.IsConfigured || !ArrayComparer.AreEqual(context.HeaderBytes, this.FrameBytes))
		{
			context.Configure(this.FrameBytes);
		}
	}

	public void PushFrame(DecodeContext context)
	{
		EnqueueFrame(PartlyDecodingSettings.PartlyDecodingMode, context);
	}

	public override Gardalor.FrameTypes FrameType
	{
		get
		{
            return Gardalor.FrameTypes.Video;
        }
    }

	public override Gardalor.FrameEncodingFormats EncodingFormat
	{
		get
		{
            return Gardalor.FrameEncodingFormats.YUV420;
        }
    }
}
