/// <summary>
/// Decodes MJPEG video frames by registering two handlers with the base decoder, one for the
/// default preset and one for the partial decoding mode. Frames are queued under the partial mode
/// through PushFrame. Both handlers pass isDecoded by reference to TryDecodeFrame, so IsDecoded
/// reports whatever the last decode left there.
/// </summary>
internal class FlagFrameDecoder : AbstractFrameDecoder
{
	private static DecodingRequirement defaultRequirement;

	private static DecodingRequirement partlyRequirement;

	private bool isDecoded;

	public bool IsDecoded
	{
		get
		{
			return isDecoded;
		}
	}

	static FlagFrameDecoder()
	{
		QuabeTec.DecodingSystem.FrameDecodings[] array = new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			PartlyDecodingSettings.PartlyDecodingMode
		};
		QuabeTec.DecodingSystem.FrameDecodings[] array2 = new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			PartlyDecodingSettings.PartlyDecodingMode
		};
		// The default requirement lists the partial mode in both of its arrays, while the partial
		// requirement gets two empty arrays.
		defaultRequirement = new DecodingRequirement(DecodingPresets.Default, array, array2);
		array = new QuabeTec.DecodingSystem.FrameDecodings[0];
		array2 = new QuabeTec.DecodingSystem.FrameDecodings[0];
		partlyRequirement = new DecodingRequirement(PartlyDecodingSettings.PartlyDecodingMode, array, array2);
	}

	public FlagFrameDecoder(Gardalor.IReferencedBytes bytes)
		: base(bytes)
	{
		// Both handlers cast the context to DecodeContext2, so any other context type throws
		// InvalidCastException.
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
		// The two handlers differ only in the third argument: true here and false in
		// DecodeSecondary.
		return TryDecodeFrame(decodeContext, false, true, ref this.isDecoded);
	}

	private bool DecodeSecondary(DecodeContext context)
	{
		DecodeContext2 decodeContext = (DecodeContext2)context;
		return TryDecodeFrame(decodeContext, false, false, ref this.isDecoded);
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
            return Gardalor.FrameEncodingFormats.MJPEG;
        }
    }
}
