/// <summary>
/// Decodes video frames in the partial mode and keeps both a BGR and a YCbCr copy of the result.
/// DecodeFrame returns false until the decoder is configured, which StoreFrameBytes does. It then
/// runs the decoder on SourceBytes and stores the BGR output with its offset and length. When the
/// decoder reports YUV420, it fills YCbCr through AcquireBytes before calling UpdateFromYCbCr and
/// SetDimensions.
/// </summary>
public abstract class PartialFrameDecoder : DecodedFrameBase
{
	protected PartialFrameDecoder(Gardalor.IReferencedBytes bytes)
		: base(bytes)
	{
	}

	public override Gardalor.FrameTypes FrameType
	{
		get
		{
            return Gardalor.FrameTypes.Video;
        }
    }

	public override bool UsesFirstSetup
	{
		get
		{
			return IsSetupUsed(QuabeTec.DecodingSystem.FrameDecodings.Partly);
		}
	}

	public override bool IsDecodingAvailable()
	{
		return IsModeAvailable(QuabeTec.DecodingSystem.FrameDecodings.Partly);
	}

	public void PushFrame(DecodeContext context)
	{
		EnqueueFrame(QuabeTec.DecodingSystem.FrameDecodings.Partly, context);
	}

	public override byte[] AcquireBytes()
	{
		if (this.BgrBytes == null)
		{
			return null;
		}
		System.Guid guid = default(System.Guid);
		// The YCbCr copy is built only while YCbCrBytes is unset; later calls return it unchanged.
		// With a buffer pool, a buffer is taken first so that its id can be used to store the
		// converted array back.
		if (this.YCbCrBytes == null)
		{
			if (this.BuffYCbCr != null)
			{
				this.YCbCrBytes = this.BuffYCbCr.AcquireBuffer(out guid);
				this.YCbCrBufferId = guid;
			}
			ColorSpaceConverter.BgrToYCbCr(this.BgrBytes, this.DataOffset, this.DataLength, out this.YCbCrBytes);
			if (this.BuffYCbCr != null)
			{
				this.BuffYCbCr.UpdateBuffer(this.YCbCrBufferId, this.YCbCrBytes);
			}
		}
		return this.YCbCrBytes;
	}

	public override byte[] GetCachedBytes()
	{
		return this.BgrBytes;
	}

	protected override void ResetCache()
	{
		base.ResetCache();
		this.CachedFrame = null;
	}

	protected void StoreFrameBytes(DecoderBase2 decoder, byte[] bf)
	{
		// Reconfiguration happens only when the decoder is unconfigured or its header differs from
		// bf, so an unchanged header costs just a byte comparison.
		if (!decoder.IsConfigured || !ArrayComparer.AreEqual(decoder.HeaderBytes, bf))
		{
			decoder.Configure(bf);
		}
	}

	protected bool DecodeFrame(DecoderBase2 decoder, bool decodeFully)
	{
		if (!decoder.IsConfigured)
		{
			return false;
		}
		Gardalor.VideoRequiredTypes videoRequiredTypes;
		FrameBuffer frameBuffer;
		PacketBuffer packetBuffer;
		bool flag;
		PartialFrameDecoder obj;
		bool lockTaken;
		System.Guid guid;
		// The BGR buffer is taken from the pool under a lock on this object, the same lock that
		// guards publishing the results below.
		if (this.BuffBgr != null)
		{
			obj = this;
			lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(obj, ref lockTaken);
				this.BgrBytes = this.BuffBgr.AcquireBuffer(out guid);
				this.BgrBufferId = guid;
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(obj);
				}
			}
		}
		videoRequiredTypes = this.RequiredTypes;
		frameBuffer = new FrameBuffer();
		frameBuffer.Target = this.Payload as byte[];
		packetBuffer = new PacketBuffer();
		packetBuffer.Data = this.BgrBytes;
		// A true decodeFully runs TryDecodeFrame, and a false one runs TryProcessFrame. Both
		// receive the buffers by ref and may replace them.
		flag = ((!decodeFully) ? decoder.TryProcessFrame(this.SourceBytes, ref videoRequiredTypes, ref frameBuffer, ref packetBuffer, this.TargetSize) : decoder.TryDecodeFrame(this.SourceBytes, ref videoRequiredTypes, ref frameBuffer, ref packetBuffer, this.TargetSize));
		// Context is set whether or not decoding succeeded.
		decoder.Context = this;
		if (flag)
		{
			this.DataOffset = packetBuffer.Offset;
			this.DataLength = packetBuffer.Length;
			this.BgrBytes = packetBuffer.Data;
			obj = this;
			lockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(obj, ref lockTaken);
				// BgrBytes was already updated above, which AcquireBytes needs because it returns
				// null while BgrBytes is null.
				this.DecodedTypes = videoRequiredTypes;
				if (this.BuffBgr != null)
				{
					this.BuffBgr.UpdateBuffer(this.BgrBufferId, this.BgrBytes);
				}
				if (this.DecodedTypes.HasFlag(Gardalor.VideoRequiredTypes.YUV420))
				{
					this.YCbCrBytes = this.AcquireBytes();
				}
				if (this.DecodedTypes.HasFlag(Gardalor.VideoRequiredTypes.YUV420))
				{
					this.UpdateFromYCbCr(this.YCbCrBytes);
				}
				this.Payload = frameBuffer.Target;
				// Pts is passed as the frame size and Dts as the origin.
				this.SetDimensions(frameBuffer.Pts, frameBuffer.PixelFormat, frameBuffer.Dts);
			}
			finally
			{
				if (lockTaken)
				{
					System.Threading.Monitor.Exit(obj);
				}
			}
		}
		return flag;
	}
}
