/*
 * Wraps one JPEG frame and exposes a full and a partial decode, both registered with the base
 * class as decoders that run on a single JpegDecodeContext shared by every instance. DecodePartly
 * produces only the raw YCbCr buffer, sampling and channel count. DecodeFull also stores decoded
 * data and sets the frame format. GetYCbCrData and GetBgrData then convert the raw buffer lazily
 * according to the recorded sampling and channel count, and they cache their results in fields
 * that ResetCachedBuffers clears. Until a decode succeeds the sampling stays Unknown, so
 * GetBgrData returns null.
 */
using System;
using Gardalor;
using QuabeTec.DecodingSystem;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public class JpegDecodedFrame : DecodedFrameBase
{
	public bool IsNmJpeg
	{
		get
		{
			return this.isNmJpeg;
		}
	}

	public override bool IsPartlyDecoded
	{
		get
		{
			// The value comes from CanDecode for the partial mode, which only checks availability
			// and runs no decoding.
			return this.CanDecode(DecodingStageKeysAlt.PartlyDecodingMode);
		}
	}

	public override bool SupportsPartlyDecoding()
	{
		// Calls Decode for the partial mode, which runs the partial decode, and returns its
		// result.
		return this.Decode(DecodingStageKeysAlt.PartlyDecodingMode);
	}

	public JpegDecodedFrame(IReferencedBytes buffer) : base(buffer)
	{
		this.ConnectDecoder(JpegDecodedFrame.fullDecodingRequirement, new DecoderPredicate(this.DecodeFull));
		this.ConnectDecoder(JpegDecodedFrame.partlyDecodingRequirement, new DecoderPredicate(this.DecodePartly));
		// Both modes use the same static context, so decodes of all instances go through one
		// JpegDecodeContext object.
		this.AttachDecodeContext(DecodingPresets.FullDecodingMode, JpegDecodedFrame.sharedDecodeContext);
		this.AttachDecodeContext(DecodingStageKeysAlt.PartlyDecodingMode, JpegDecodedFrame.sharedDecodeContext);
	}

	public JpegDecodedFrame(RawFrameWrapper rawFrameWrapper) : this(rawFrameWrapper.UndecodedRefData)
	{
		base.InitFromRawFrame(rawFrameWrapper);
		// Only this constructor sets the flag. Frames built from a bare buffer always report
		// false.
		this.isNmJpeg = (rawFrameWrapper.Frame is RawNMJPEGFrame);
	}

	private bool DecodeFull(DecodeContext context)
	{
		Guid bufferId = default(Guid);
		if (this.BuffRawYCbCr != null)
		{
			this.rawYCbCrBuffer = this.BuffRawYCbCr.AcquireBuffer(ref bufferId);
			this.rawYCbCrBufferId = bufferId;
		}
		JpegDecodeContext jpegContext = (JpegDecodeContext)context;
		byte[] array = this.decodedData as byte[];
		Ipp_JPEG_SAMPLING sampling = Ipp_JPEG_SAMPLING.Unknown;
		int channels = 3;
		int decodedWidth = 0;
		int decodedHeight = 0;
		int decodedStride = 0;
		bool decodeFlag = true;
		// The decoder writes width and height straight into the fields, even on failure, and may
		// replace the decodedData array and the raw buffer through the refs.
		bool result = jpegContext.DecodeFullFrame(this.sourceBytes, ref array, ref this.rawYCbCrBuffer, ref sampling, ref channels, ref this.width, ref this.height, ref decodedWidth, ref decodedHeight, ref decodedStride, ref decodeFlag);
		if (result)
		{
			lock (this)
			{
				this.lastRequiredTypes = this.requiredTypes;
				// ReceiveRawData is added only when the entry-frame flag was set and then cleared.
				if (this.requiredTypes.HasFlag(VideoRequiredTypes.ReceiveEntryFrameId))
				{
					this.requiredTypes &= ~VideoRequiredTypes.ReceiveEntryFrameId;
					this.requiredTypes |= VideoRequiredTypes.ReceiveRawData;
				}
				if (this.BuffRawYCbCr != null)
				{
					this.BuffRawYCbCr.UpdateBuffer(this.rawYCbCrBufferId, this.rawYCbCrBuffer);
				}
				this.UpdateRawData(this.rawYCbCrBuffer);
				this.jpegSampling = sampling;
				this.channelCount = channels;
				this.decodedData = array;
				// The check runs after the fields above have been assigned, so those assignments
				// remain in place when the exception is thrown.
				if (array == null)
				{
					throw new FrameException("Кадр декодирован, а декодированных данных нет.");
				}
				FrameSize size = new FrameSize(decodedWidth, decodedHeight);
				// A stride equal to the 8-aligned width is treated as one byte per pixel, giving
				// Grayscale. Any other stride gives RGB.
				McPixelFormats pixelFormat = (decodedStride == SizeAlignment.Align(decodedWidth, 8)) ? McPixelFormats.Grayscale : McPixelFormats.RGB;
				this.SetFrameFormat(size, pixelFormat, size);
			}
		}
		return result;
	}

	private bool DecodePartly(DecodeContext context)
	{
		Guid bufferId = default(Guid);
		if (this.BuffRawYCbCr != null)
		{
			this.rawYCbCrBuffer = this.BuffRawYCbCr.AcquireBuffer(ref bufferId);
			this.rawYCbCrBufferId = bufferId;
		}
		Ipp_JPEG_SAMPLING sampling = Ipp_JPEG_SAMPLING.Unknown;
		int num = 3;
		bool decodeFlag = true;
		bool result = ((JpegDecodeContext)context).DecodeSingleFrame(this.sourceBytes, ref this.rawYCbCrBuffer, ref sampling, ref num, ref this.width, ref this.height, ref decodeFlag);
		if (result)
		{
			lock (this)
			{
				// Only lastRequiredTypes loses the entry-frame flag; requiredTypes itself is left
				// unchanged. No decoded data or frame format is set here.
				this.lastRequiredTypes = this.requiredTypes & ~VideoRequiredTypes.ReceiveEntryFrameId;
				if (this.BuffRawYCbCr != null)
				{
					this.BuffRawYCbCr.UpdateBuffer(this.rawYCbCrBufferId, this.rawYCbCrBuffer);
				}
				this.UpdateRawData(this.rawYCbCrBuffer);
				this.jpegSampling = sampling;
				this.channelCount = num;
			}
		}
		return result;
	}

	public override FrameTypes FrameType
	{
		get
		{
			return FrameTypes.Video;
		}
	}

	public override FrameEncodingFormats EncodingFormat
	{
		get
		{
			return FrameEncodingFormats.Jpeg;
		}
	}

	public unsafe override byte[] GetYCbCrData()
	{
		// Unlike ReadYCbCrBytes, this method checks for raw data before it returns the cached
		// buffer.
		byte[] array = this.GetRawBuffer();
		if (array == null)
		{
			return null;
		}
		if (this.yCbCrBuffer != null)
		{
			return this.yCbCrBuffer;
		}
		int num = this.width * this.height;
		// num2 is the size of one 4:2:0 chroma plane. The 4:2:2 branch instead uses num/2 per
		// chroma plane.
		int num2 = this.width * this.height >> 2;
		Guid bufferId = default(Guid);
		if (this.BuffYCbCr != null)
		{
			this.yCbCrBuffer = this.BuffYCbCr.AcquireBuffer(ref bufferId);
			this.yCbCrBufferId = bufferId;
		}
		int num3 = num * 3;
		if (this.yCbCrBuffer == null || this.yCbCrBuffer.Length != num3)
		{
			this.yCbCrBuffer = new byte[num3];
			if (this.BuffYCbCr != null)
			{
				this.BuffYCbCr.UpdateBuffer(this.yCbCrBufferId, this.yCbCrBuffer);
			}
		}
		int num4 = this.width >> 1;
		int num5 = this.height >> 1;
		Ipp_JPEG_SAMPLING sampling = this.jpegSampling;
		// Sampling values other than the three handled here, and channel counts other than the
		// ones tested, return the buffer without writing to it.
		if (sampling != Ipp_JPEG_SAMPLING.YCbCr420)
		{
			if (sampling != Ipp_JPEG_SAMPLING.YCbCr422)
			{
				if (sampling == Ipp_JPEG_SAMPLING.YCbCr444)
				{
					if (this.channelCount == 3)
					{
						// For 4:4:4 with three channels, the raw planes already have the output
						// layout and are copied whole.
						Buffer.BlockCopy(array, 0, this.yCbCrBuffer, 0, array.Length);
					}
					else if (this.channelCount == 1)
					{
						Buffer.BlockCopy(array, 0, this.yCbCrBuffer, 0, num);
						int i = num * 3;
						int num7 = num;
						while (i > num7)
						{
							// The grayscale input has only a Y plane, so both chroma planes are
							// filled with 128, the midpoint of the 8-bit range.
							this.yCbCrBuffer[num7] = 128;
							num7++;
						}
					}
				}
			}
			else if (this.channelCount == 3)
			{
				Buffer.BlockCopy(array, 0, this.yCbCrBuffer, 0, num);
				fixed (byte* ptr = &array[num])
				{
					fixed (byte* ptr2 = &array[num + num / 2])
					{
						fixed (byte* ptr3 = &this.yCbCrBuffer[num])
						{
							fixed (byte* ptr4 = &this.yCbCrBuffer[num << 1])
							{
								// 4:2:2 halves only the horizontal resolution. Every row is
								// processed, and each chroma sample is written to two neighbouring
								// columns.
								for (int j = 0; j < this.height; j++)
								{
									for (int k = 0; k < num4; k++)
									{
										byte b = ptr[k + j * num4];
										ptr3[(k << 1) + j * this.width] = b;
										ptr3[(k << 1) + j * this.width + 1] = b;
										byte b2 = ptr2[k + j * num4];
										ptr4[(k << 1) + j * this.width] = b2;
										ptr4[(k << 1) + j * this.width + 1] = b2;
									}
								}
							}
						}
					}
				}
			}
		}
		else if (this.channelCount == 3)
		{
			Buffer.BlockCopy(array, 0, this.yCbCrBuffer, 0, num);
			fixed (byte* ptr5 = &array[num])
			{
				fixed (byte* ptr6 = &array[num + num2])
				{
					fixed (byte* ptr7 = &this.yCbCrBuffer[num])
					{
						fixed (byte* ptr8 = &this.yCbCrBuffer[num << 1])
						{
							// 4:2:0 halves both directions, so each chroma sample fills a 2x2
							// block in the full-size output.
							for (int l = 0; l < num5; l++)
							{
								for (int m = 0; m < num4; m++)
								{
									byte b3 = ptr5[m + l * num4];
									ptr7[(m + l * this.width << 1) + 1] = (ptr7[m + l * this.width << 1] = b3);
									ptr7[(m << 1) + ((l << 1) + 1) * this.width + 1] = (ptr7[(m << 1) + ((l << 1) + 1) * this.width] = b3);
									byte b4 = ptr6[m + l * num4];
									ptr8[(m + l * this.width << 1) + 1] = (ptr8[m + l * this.width << 1] = b4);
									ptr8[(m << 1) + ((l << 1) + 1) * this.width + 1] = (ptr8[(m << 1) + ((l << 1) + 1) * this.width] = b4);
								}
							}
						}
					}
				}
			}
		}
		return this.yCbCrBuffer;
	}

	public override byte[] GetBgrData()
	{
		byte[] array = this.GetRawBuffer();
		if (array == null)
		{
			return null;
		}
		if (this.bgrBuffer != null)
		{
			return this.bgrBuffer;
		}
		Guid bufferId = default(Guid);
		if (this.BuffBgr != null)
		{
			this.bgrBuffer = this.BuffBgr.AcquireBuffer(ref bufferId);
			this.bgrBufferId = bufferId;
		}
		int bgrSize = this.width * this.height * 3;
		if (this.bgrBuffer == null || this.bgrBuffer.Length != bgrSize)
		{
			this.bgrBuffer = new byte[bgrSize];
			if (this.BuffBgr != null)
			{
				this.BuffBgr.UpdateBuffer(this.bgrBufferId, this.bgrBuffer);
			}
		}
		// -1 marks a sampling and channel combination with no conversion, which makes the method
		// return null.
		int num = -1;
		base.ValidateCachedData();
		Ipp_JPEG_SAMPLING sampling = this.jpegSampling;
		if (sampling != Ipp_JPEG_SAMPLING.YCbCr444)
		{
			if (sampling != Ipp_JPEG_SAMPLING.YCbCr422)
			{
				if (sampling == Ipp_JPEG_SAMPLING.YCbCr420)
				{
					if (this.channelCount == 3)
					{
						// 4:2:0 data is first expanded to full size by GetYCbCrData and then goes
						// through the 4:4:4 converter.
						num = JpegNative.YCbCr444ToBgr(this.GetYCbCrData(), this.width, this.height, this.bgrBuffer);
					}
				}
			}
			else if (this.channelCount == 3)
			{
				num = JpegNative.YCbCr422ToBgr(array, this.width, this.height, this.bgrBuffer);
			}
		}
		else if (this.channelCount == 3)
		{
			num = JpegNative.YCbCr444ToBgr(array, this.width, this.height, this.bgrBuffer);
		}
		else if (this.channelCount == 1)
		{
			num = JpegNative.GrayToBgr(array, this.width, this.height, this.bgrBuffer);
		}
		// Zero means success. On failure the cached buffer is dropped so the next call retries.
		if (num == 0)
		{
			return this.bgrBuffer;
		}
		this.bgrBuffer = null;
		return null;
	}

	protected override void ResetCachedBuffers()
	{
		base.ResetCachedBuffers();
		this.cachedData = null;
	}

	private static readonly JpegDecodeContext sharedDecodeContext = new JpegDecodeContext();

	private static readonly DecodingRequirement fullDecodingRequirement = new DecodingRequirement(DecodingPresets.FullDecodingMode, new FrameDecodings[]
	{
		DecodingStageKeysAlt.PartlyDecodingMode
	}, new FrameDecodings[]
	{
		DecodingStageKeysAlt.PartlyDecodingMode
	});

	/// <summary>
	/// Partial decoding lists no other decodings in either list, while full decoding lists the
	/// partial mode in both.
	/// </summary>
	private static readonly DecodingRequirement partlyDecodingRequirement = new DecodingRequirement(DecodingStageKeysAlt.PartlyDecodingMode, new FrameDecodings[0], new FrameDecodings[0]);

	private readonly bool isNmJpeg;

	/// <summary>
	/// Unknown and three channels stay in effect until DecodeFull or DecodePartly succeeds.
	/// </summary>
	private Ipp_JPEG_SAMPLING jpegSampling = Ipp_JPEG_SAMPLING.Unknown;

	private int channelCount = 3;
}
