/*
 * Decodes a JPEG I-frame through a session that is either a JpegFrameDecoder or a DecoderWrapper.
 * A JPEG partly decode fills only YCbCr, while a full decode also yields the payload and frame
 * geometry. A wrapped decode yields BGR. GetRenderedData and CopyDecodedData then produce YCbCr or
 * BGR on demand and cache the results in inherited fields and optional pooled buffers.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System;

public class VideoFrameDecoder : DecodedFrameBase
{
	private static readonly DecodingRoute fullDecodingRoute;
	private static readonly DecodingRoute partlyDecodingRoute;

	/// <summary>
	/// Set from the constructor's second flag; in this class it is only read through IsPartial.
	/// </summary>
	private readonly bool _isPartial;

	public bool IsPartial => _isPartial;

	public override FrameTypes FrameType => FrameTypes.I;

	public override FrameEncodingFormats EncodingFormat => FrameEncodingFormats.Jpeg;

	/// <summary>
	/// Counts the Partly level, so a frame that is only partly decoded already reports data.
	/// </summary>
	public override bool HasDecodedData => IsDecodedIn(QuabeTec.DecodingSystem.FrameDecodings.Partly);

	static VideoFrameDecoder()
	{
		fullDecodingRoute = new DecodingRoute(DecodingBase.BaseDecoding, new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			QuabeTec.DecodingSystem.FrameDecodings.Partly
		}, new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			QuabeTec.DecodingSystem.FrameDecodings.Partly
		});
		partlyDecodingRoute = new DecodingRoute(QuabeTec.DecodingSystem.FrameDecodings.Partly, new QuabeTec.DecodingSystem.FrameDecodings[0], new QuabeTec.DecodingSystem.FrameDecodings[0]);
	}

	public VideoFrameDecoder(IReferencedBytes r_bytes, bool r_forCuda = false)
		: base(r_bytes)
	{
		RegisterDecoder(fullDecodingRoute, new DecoderPredicate(DecodeFull));
		RegisterDecoder(partlyDecodingRoute, new DecoderPredicate(DecodePartly));
		_isPartial = r_forCuda;
	}

	/// <summary>
	/// A JPEG session gets the cached YCbCr or a conversion of the decoded data, a wrapped session
	/// gets its BGR converted, and any other session gets null.
	/// </summary>
	public override byte[] GetRenderedData()
	{
		DecoderSession fd = GetDecoder(QuabeTec.DecodingSystem.FrameDecodings.Full);
		if (fd is JpegFrameDecoder jpegDecoder)
		{
			byte[] array = GetDecodedData();
			if (array == null)
			{
				return null;
			}
			if (yCbCrBytes != null)
			{
				return yCbCrBytes;
			}
			return ConvertToYCbCr(jpegDecoder, array);
		}
		if (fd is DecoderWrapper)
		{
			return ConvertBgrToYCbCr();
		}
		return null;
	}

	/// <summary>
	/// Decodes BGR lazily for JPEG; for a wrapped session it hands out bgrBytes, which
	/// DecodeWrapped filled.
	/// </summary>
	public override byte[] CopyDecodedData()
	{
		DecoderSession fd = GetDecoder(QuabeTec.DecodingSystem.FrameDecodings.Full);
		if (fd is JpegFrameDecoder jpegDecoder)
		{
			return DecodeBgr(jpegDecoder);
		}
		if (fd is DecoderWrapper)
		{
			return bgrBytes;
		}
		return null;
	}

	private bool DecodeFull(DecoderSession fd)
	{
		if (fd is JpegFrameDecoder jpegDecoder)
		{
			return DecodeJpeg(jpegDecoder, r_force: true);
		}
		if (fd is DecoderWrapper r_decoder)
		{
			return DecodeWrapped(r_decoder);
		}
		// Unknown session types throw here, unlike the format decoders, which return false.
		throw new ArgumentOutOfRangeException("frameDecoder");
	}

	private bool DecodePartly(DecoderSession fd)
	{
		if (fd is JpegFrameDecoder jpegDecoder)
		{
			return DecodeJpeg(jpegDecoder, r_force: false);
		}
		if (fd is DecoderWrapper r_decoder)
		{
			return DecodeWrapped(r_decoder);
		}
		throw new ArgumentOutOfRangeException("frameDecoder");
	}

	/// <summary>
	/// When r_force is set, this yields the decoded bytes, raw YCbCr, width, height and stride;
	/// otherwise it fills only YCbCr and the byte sizes.
	/// </summary>
	private bool DecodeJpeg(JpegFrameDecoder r_decoder, bool r_force = false)
	{
		// Takes a pooled buffer first and keeps its id so the pool can be updated after decoding.
		if ((object)BuffRawYCbCr != null)
		{
			Guid r_id;
			rawYCbCrBytes = ((DataBuffers<byte[]>)BuffRawYCbCr).AcquireBuffer(out r_id);
			RawYCbCrBufferId = r_id;
		}
		byte[] decoded = decodedData as byte[];
		int width = 0;
		int height = 0;
		int stride = 0;
		bool result;
		if (r_force)
		{
			result = r_decoder.TryDecode(undecodedBytes, out decoded, out rawYCbCrBytes, out ByteWidth, out ByteHeight, out width, out height, out stride);
			if (result && decoded == null)
			{
				throw new FrameException("Кадр декодирован, а декодированных данных нет.");
			}
		}
		else
		{
			result = r_decoder.TryDecodePartly(undecodedBytes, out rawYCbCrBytes, out ByteWidth, out ByteHeight);
		}
		if (!result)
		{
			return false;
		}
		lock (this)
		{
			DecodedRequiredTypes = SourceRequiredTypes;
			// Flag 4 is cleared from the source request only after the full set has been copied to
			// DecodedRequiredTypes.
			if (SourceRequiredTypes.HasFlag((VideoRequiredTypes)4))
			{
				SourceRequiredTypes &= ~(VideoRequiredTypes)4;
			}
			if ((object)BuffRawYCbCr != null)
			{
				((DataBuffers<byte[]>)BuffRawYCbCr).UpdateBuffer(RawYCbCrBufferId, rawYCbCrBytes);
			}
			SetDecodedData(rawYCbCrBytes);
			// Only a full decode sets flag 2, stores the payload and initializes frame geometry.
			if (r_force)
			{
				SourceRequiredTypes |= (VideoRequiredTypes)2;
				decodedData = decoded;
				FrameSize r_size = new FrameSize(width, height);
				// A stride equal to GetStride(width, 8) is read as Bgr24, and any other stride as
				// Bgr32.
				InitializeFromFrames(r_size, (stride == StrideCalculator.GetStride(width, 8)) ? McPixelFormats.Bgr24 : McPixelFormats.Bgr32, r_size);
			}
		}
		return true;
	}

	private bool DecodeWrapped(DecoderWrapper r_decoder)
	{
		if ((object)BuffBgr != null)
		{
			Guid r_id;
			// The buffer is acquired under the lock so that bgrBytes and BgrBufferId change
			// together.
			lock (this)
			{
				bgrBytes = ((DataBuffers<byte[]>)BuffBgr).AcquireBuffer(out r_id);
				BgrBufferId = r_id;
			}
		}
		VideoRequiredTypes requiredTypes = SourceRequiredTypes;
		DecodedFrame2 frame = new DecodedFrame2
		{
			Payload = (decodedData as byte[])
		};
		EncodedPacket p_decoded = new EncodedPacket
		{
			Data = bgrBytes
		};
		if (r_decoder.TryDecode(undecodedBytes, out requiredTypes, out frame, out p_decoded, ColorMode))
		{
			// On success, LineStride and PlaneStride become ByteWidth and ByteHeight, and the
			// decoder's array replaces bgrBytes.
			ByteWidth = p_decoded.LineStride;
			ByteHeight = p_decoded.PlaneStride;
			bgrBytes = p_decoded.Data;
			lock (this)
			{
				DecodedRequiredTypes = requiredTypes;
				if ((object)BuffBgr != null)
				{
					((DataBuffers<byte[]>)BuffBgr).UpdateBuffer(BgrBufferId, bgrBytes);
				}
				// When flag 1 is requested, YCbCr is derived from the new BGR through
				// GetRenderedData and stored as the decoded data.
				if (DecodedRequiredTypes.HasFlag((VideoRequiredTypes)1))
				{
					yCbCrBytes = GetRenderedData();
				}
				if (DecodedRequiredTypes.HasFlag((VideoRequiredTypes)1))
				{
					SetDecodedData(yCbCrBytes);
				}
				decodedData = frame.Payload;
				InitializeFromFrames(frame.Size, frame.PixelFormat, frame.DisplaySize);
			}
			return true;
		}
		return false;
	}

	private byte[] ConvertToYCbCr(JpegFrameDecoder r_decoder, byte[] r_input)
	{
		if ((object)BuffYCbCr != null)
		{
			Guid r_id;
			yCbCrBytes = ((DataBuffers<byte[]>)BuffYCbCr).AcquireBuffer(out r_id);
			YCbCrBufferId = r_id;
		}
		int num = ByteWidth * ByteHeight * 3;
		// The buffer is reused only if its length equals ByteWidth*ByteHeight*3, for example
		// 640*480*3 = 921600. Otherwise a new array is allocated and written back to the pool.
		if (yCbCrBytes == null || yCbCrBytes.Length != num)
		{
			yCbCrBytes = new byte[num];
			if ((object)BuffYCbCr != null)
			{
				((DataBuffers<byte[]>)BuffYCbCr).UpdateBuffer(YCbCrBufferId, yCbCrBytes);
			}
		}
		r_decoder.FillYCbCr(r_input, yCbCrBytes, ByteWidth, ByteHeight);
		return yCbCrBytes;
	}

	/// <summary>
	/// Returns null until decoded data exists and reuses bgrBytes once it is filled. A nonzero
	/// DecodeInto result means failure and yields null.
	/// </summary>
	private byte[] DecodeBgr(JpegFrameDecoder r_decoder)
	{
		if (GetDecodedData() == null)
		{
			return null;
		}
		if (bgrBytes != null)
		{
			return bgrBytes;
		}
		if ((object)BuffBgr != null)
		{
			Guid r_id;
			bgrBytes = ((DataBuffers<byte[]>)BuffBgr).AcquireBuffer(out r_id);
			BgrBufferId = r_id;
		}
		ResizeDataBuffer();
		if (r_decoder.DecodeInto(this, bgrBytes) != 0)
		{
			return null;
		}
		return bgrBytes;
	}

	/// <summary>
	/// Converts once and returns the cache afterwards. The conversion may replace yCbCrBytes
	/// through ref, so the pool is updated after it.
	/// </summary>
	private byte[] ConvertBgrToYCbCr()
	{
		if (bgrBytes == null)
		{
			return null;
		}
		if (yCbCrBytes != null)
		{
			return yCbCrBytes;
		}
		if ((object)BuffYCbCr != null)
		{
			Guid r_id;
			yCbCrBytes = ((DataBuffers<byte[]>)BuffYCbCr).AcquireBuffer(out r_id);
			YCbCrBufferId = r_id;
		}
		ColorConverter.BgrToYCbCr(bgrBytes, ByteWidth, ByteHeight, ref yCbCrBytes);
		((DataBuffers<byte[]>)BuffYCbCr)?.UpdateBuffer(YCbCrBufferId, yCbCrBytes);
		return yCbCrBytes;
	}

	protected override void ReleaseBuffers()
	{
		base.ReleaseBuffers();
		DecodedData = null;
	}

	/// <summary>
	/// Asks TryDecode for the Partly level, which may trigger a decode rather than only report
	/// state.
	/// </summary>
	public override bool IsPartlyDecoded()
	{
		return TryDecode(QuabeTec.DecodingSystem.FrameDecodings.Partly);
	}
}
