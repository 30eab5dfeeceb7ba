/*
 * Declares managed bindings to a native MPEG-4 decoding library and the frame decoder classes that
 * plug into a rule-based decoding framework. The interop classes declare native entry points and
 * wrap two of them so that managed byte arrays are pinned for the duration of the native call.
 * Each decoder class registers two decoding rules in its constructor, both routed to one callback.
 * That callback checks the runtime type of the decoder it is handed before passing it on to the
 * shared base decoding routine with a fixed codec frame type. FrameImageDecoder exposes the
 * decoded pixels, either raw or processed, as 24-bit image data.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using QuabeTec.DecodingSystem;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;
using QuabeTec.PlatformInvoke;

public static class Mpeg4DecoderInterop
{
	private const string LibraryName = "ippMpeg4Decoder";

	/// <summary>
	/// The bindings use Cdecl, so they must match native exports built with the C calling
	/// convention, or the stack is corrupted on return.
	/// </summary>
	[DllImport("ippMpeg4Decoder", EntryPoint = "Resize", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int Resize(byte* source, int sourceWidth, int sourceHeight, int sourceStep, byte* destination, int destinationWidth, int destinationHeight, int destinationStep, int mode);

	/// <summary>
	/// The handle slots are passed by address so native code can write to them; the same six slots
	/// are later handed to FreeMpeg4Decoder, so the caller keeps them together between calls.
	/// </summary>
	[DllImport("ippMpeg4Decoder", EntryPoint = "InitilizeMpeg4Decoder", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int InitializeMpeg4Decoder(byte* data, uint length, IntPtr* decoderState, IntPtr* videoInfo, IntPtr* frameBuffer, IntPtr* bitstream, IntPtr* colorState, IntPtr* renderState);

	[DllImport("ippMpeg4Decoder", EntryPoint = "FreeMpeg4Decoder", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern void FreeMpeg4Decoder(IntPtr* decoderState, IntPtr* videoInfo, IntPtr* frameBuffer, IntPtr* bitstream, IntPtr* colorState, IntPtr* renderState);

	/// <summary>
	/// Takes the same state slots as initialization, but not the render state, plus out pointers
	/// for the output buffer and its length and three caller-supplied plane pointers.
	/// </summary>
	[DllImport("ippMpeg4Decoder", EntryPoint = "DecodeFrame", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int DecodeFrame(byte* data, uint length, IntPtr* decoderState, IntPtr* videoInfo, IntPtr* frameBuffer, IntPtr* bitstream, IntPtr* colorState, byte** output, uint* outputLength, int mode, short* parameters, byte* yPlane, byte* cbPlane, byte* crPlane);

	[DllImport("ippMpeg4Decoder", EntryPoint = "GetFrameWidth", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int GetFrameWidth(IntPtr* decoderState);

	[DllImport("ippMpeg4Decoder", EntryPoint = "GetFrameHeight", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int GetFrameHeight(IntPtr* decoderState);

	[DllImport("ippMpeg4Decoder", EntryPoint = "GetRenderWidth", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int GetRenderWidth(IntPtr* renderState);

	[DllImport("ippMpeg4Decoder", EntryPoint = "GetRenderHeight", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int GetRenderHeight(IntPtr* renderState);

	[DllImport("ippMpeg4Decoder", EntryPoint = "GetRenderColorFormat", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern IppColorFormat GetRenderColorFormat(IntPtr* renderState);

	[DllImport("ippMpeg4Decoder", EntryPoint = "GetRenderBytesPerPixel", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int GetRenderBytesPerPixel(IntPtr* renderState);

	[DllImport("ippMpeg4Decoder", EntryPoint = "SetRenderFormat", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int SetRenderFormat(IntPtr* decoderState, IntPtr* renderState, int width, int height, IppColorFormat format);

	[DllImport("ippMpeg4Decoder", EntryPoint = "YCbCr420_To_BGR", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int YCbCr420ToBgr(byte* source, int width, int height, byte* destination);

	/// <summary>
	/// Returns the native status code unchanged and catches nothing, unlike the conversion wrapper
	/// below.
	/// </summary>
	public static unsafe int ResizeImage(byte[] source, int sourceWidth, int sourceHeight, int sourceStep, byte[] destination, int destinationWidth, int destinationHeight, int destinationStep, int mode)
	{
		// Taking the address of element zero throws IndexOutOfRangeException for an empty array
		// and NullReferenceException for a null one, so both buffers must hold at least one byte.
		fixed (byte* sourcePointer = &source[0])
		{
			// Both arrays stay pinned only inside the nested fixed blocks, so native code must not
			// keep either pointer after Resize returns.
			fixed (byte* destinationPointer = &destination[0])
			{
				return Resize(sourcePointer, sourceWidth, sourceHeight, sourceStep, destinationPointer, destinationWidth, destinationHeight, destinationStep, mode);
			}
		}
	}

	public static unsafe int ConvertYCbCr420ToBgr(byte[] source, int width, int height, byte[] destination)
	{
		// Starts at -1 so that a failed call and the catch path report the same value.
		int result = -1;
		try
		{
			// Pinning an array with fixed yields a null pointer for a null or empty array instead
			// of throwing, so such input reaches native code as a null pointer.
			fixed (byte* sourcePointer = source)
			{
				fixed (byte* destinationPointer = destination)
				{
					result = YCbCr420ToBgr(sourcePointer, width, height, destinationPointer);
				}
			}
		}
		catch (Exception ex)
		{
			// Only managed exceptions raised around the call reach this handler; the exception is
			// logged and the caller gets -1.
			ErrorLogger.LogError(ex, "Ошибка при преобразовации цвета из YCbCr420 в BGR24");
			return -1;
		}
		return result;
	}
}
/// <summary>
/// Binds the same native entry point and uses the same wrapper logic as the conversion in
/// Mpeg4DecoderInterop, with the same -1 behaviour on exceptions.
/// </summary>
public static class ColorConversionInterop
{
	private const string LibraryName = "ippMpeg4Decoder";

	[DllImport("ippMpeg4Decoder", EntryPoint = "YCbCr420_To_BGR", CallingConvention = CallingConvention.Cdecl)]
	public unsafe static extern int YCbCr420ToBgr(byte* source, int width, int height, byte* destination);

	public static unsafe int ConvertYCbCr420ToBgr(byte[] source, int width, int height, byte[] destination)
	{
		int result = -1;
		try
		{
			fixed (byte* sourcePointer = source)
			{
				fixed (byte* destinationPointer = destination)
				{
					result = YCbCr420ToBgr(sourcePointer, width, height, destinationPointer);
				}
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.LogError(ex, "Ошибка при преобразовации цвета из YCbCr420 в BGR24");
			return -1;
		}
		return result;
	}
}
/// <summary>
/// Both rules go to one callback, so partial decoding and BMP-style decoding of a B-frame use the
/// same routine.
/// </summary>
internal class BFrameDecoder : VideoFrameDecoderBase
{
	/// <summary>
	/// The target decoding comes from KnownFrameDecodings.BmpFrameDecoding instead of Full, and
	/// Partly is named in both of the rule's lists.
	/// </summary>
	private static readonly FrameDecodingRule bmpDecodingRule = new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding, new FrameDecodings[1] { FrameDecodings.Partly }, new FrameDecodings[1] { FrameDecodings.Partly });

	/// <summary>
	/// This rule has empty lists, so it names nothing beyond Partly itself.
	/// </summary>
	private static readonly FrameDecodingRule partlyDecodingRule = new FrameDecodingRule(FrameDecodings.Partly, new FrameDecodings[0], new FrameDecodings[0]);

	public override FrameEncodingFormats EncodingFormat
	{
		get
		{
			return FrameEncodingFormats.BFrame;
		}
	}

	public BFrameDecoder(IReferencedBytes bytes)
		: base(bytes)
	{
		RegisterDecoding(bmpDecodingRule, new DecodeCallback(DecodeFrame));
		RegisterDecoding(partlyDecodingRule, new DecodeCallback(DecodeFrame));
	}

	private DecodeStatus DecodeFrame(DecoderBase decoder)
	{
		// The framework supplies a general DecoderBase, and only BFrameData is accepted; any other
		// type, or null, yields Fail before any decoding starts.
		BFrameData frameData = decoder as BFrameData;
		if (frameData == null)
		{
			return DecodeStatus.Fail;
		}
		return DecodeFrameInternal(frameData, VideoCodecFrameType.Bframe);
	}
}
internal class FullBFrameDecoder : FullFrameDecoderBase
{
	/// <summary>
	/// Same rule shape as the B-frame decoder, but its target is Full.
	/// </summary>
	private static readonly FrameDecodingRule fullDecodingRule = new FrameDecodingRule(FrameDecodings.Full, new FrameDecodings[1] { FrameDecodings.Partly }, new FrameDecodings[1] { FrameDecodings.Partly });

	private static readonly FrameDecodingRule partlyDecodingRule = new FrameDecodingRule(FrameDecodings.Partly, new FrameDecodings[0], new FrameDecodings[0]);

	public override FrameEncodingFormats EncodingFormat
	{
		get
		{
			return FrameEncodingFormats.FullBFrame;
		}
	}

	public FullBFrameDecoder(IReferencedBytes bytes)
		: base(bytes)
	{
		RegisterDecoding(fullDecodingRule, new DecodeCallback(DecodeFrame));
		RegisterDecoding(partlyDecodingRule, new DecodeCallback(DecodeFrame));
	}

	private DecodeStatus DecodeFrame(DecoderBase decoder)
	{
		// FullBFrameData is the only accepted type, and the frame type passed on is still Bframe.
		FullBFrameData frameData = decoder as FullBFrameData;
		if (frameData == null)
		{
			return DecodeStatus.Fail;
		}
		return DecodeFrameInternal(frameData, VideoCodecFrameType.Bframe);
	}
}
/// <summary>
/// Adds no members and only passes the bytes to PartialFrameDecoder; it gives the I-frame and
/// P-frame decoders a common base.
/// </summary>
internal abstract class FfmpegFrameDecoderBase : PartialFrameDecoder
{
	protected FfmpegFrameDecoderBase(IReferencedBytes bytes)
		: base(bytes)
	{
	}
}
internal class IFrameDecoder : FfmpegFrameDecoderBase
{
	private static readonly FrameDecodingRule fullDecodingRule = new FrameDecodingRule(FrameDecodings.Full, new FrameDecodings[1] { FrameDecodings.Partly }, new FrameDecodings[1] { FrameDecodings.Partly });

	private static readonly FrameDecodingRule partlyDecodingRule = new FrameDecodingRule(FrameDecodings.Partly, new FrameDecodings[0], new FrameDecodings[0]);

	public IFrameDecoder(IReferencedBytes bytes)
		: base(bytes)
	{
		RegisterDecoding(fullDecodingRule, new DecodeCallback(DecodeFrame));
		RegisterDecoding(partlyDecodingRule, new DecodeCallback(DecodeFrame));
	}

	public override FrameEncodingFormats EncodingFormat
	{
		get
		{
			return FrameEncodingFormats.FfmpegIFrame;
		}
	}

	private DecodeStatus DecodeFrame(DecoderBase decoder)
	{
		// Both this decoder and the P-frame decoder accept only an FfmpegStreamDecoder, and they
		// differ only in the frame type they pass on.
		FfmpegStreamDecoder streamDecoder = decoder as FfmpegStreamDecoder;
		if (streamDecoder == null)
		{
			return DecodeStatus.Fail;
		}
		return DecodeFrameInternal(streamDecoder, VideoCodecFrameType.Iframe);
	}
}
internal class PFrameDecoder : FfmpegFrameDecoderBase
{
	private static readonly FrameDecodingRule fullDecodingRule = new FrameDecodingRule(FrameDecodings.Full, new FrameDecodings[1] { FrameDecodings.Partly }, new FrameDecodings[1] { FrameDecodings.Partly });

	private static readonly FrameDecodingRule partlyDecodingRule = new FrameDecodingRule(FrameDecodings.Partly, new FrameDecodings[0], new FrameDecodings[0]);

	public PFrameDecoder(IReferencedBytes bytes)
		: base(bytes)
	{
		RegisterDecoding(fullDecodingRule, new DecodeCallback(DecodeFrame));
		RegisterDecoding(partlyDecodingRule, new DecodeCallback(DecodeFrame));
	}

	public override FrameEncodingFormats EncodingFormat
	{
		get
		{
			return FrameEncodingFormats.FfmpegPFrame;
		}
	}

	private DecodeStatus DecodeFrame(DecoderBase decoder)
	{
		FfmpegStreamDecoder streamDecoder = decoder as FfmpegStreamDecoder;
		if (streamDecoder == null)
		{
			return DecodeStatus.Fail;
		}
		// Pframe here is the only difference from the I-frame callback.
		return DecodeFrameInternal(streamDecoder, VideoCodecFrameType.Pframe);
	}
}
public abstract class FrameImageDecoder : DecodedBitmapFrame
{
	/// <summary>
	/// The backing fields are hidden behind IsAvailable: the getters report 0 until a subclass says
	/// the frame is available.
	/// </summary>
	private int renderWidth = 0;

	private int renderHeight = 0;

	public VideoRequiredTypes InputRequirement;

	public VideoRequiredTypes OutputRequirement;

	public abstract bool IsAvailable { get; }

	public int RenderWidth
	{
		get
		{
			if (!IsAvailable)
			{
				return 0;
			}
			return renderWidth;
		}
		protected set
		{
			renderWidth = value;
		}
	}

	public int RenderHeight
	{
		get
		{
			if (!IsAvailable)
			{
				return 0;
			}
			return renderHeight;
		}
		protected set
		{
			renderHeight = value;
		}
	}

	public Int32Size OutputSize = Int32Size.Empty;

	public abstract DecodeStatus DecodePartly();

	public abstract byte[] GetProcessedBytes();

	public abstract byte[] GetRawBytes();

	/// <summary>
	/// Always describes the data as 24 bits per pixel, whichever source is chosen, so both byte
	/// sources must already be in a 24-bit layout.
	/// </summary>
	public ImageData GetImageData(bool processed)
	{
		int width;
		int height;
		byte[] data;
		if (processed)
		{
			// The processed path uses the render size, so it reports 0 by 0 while IsAvailable is
			// false.
			width = RenderWidth;
			height = RenderHeight;
			data = GetProcessedBytes();
		}
		else
		{
			width = Width;
			height = Height;
			// The raw path uses the frame's own size and needs DecodedItem to be a byte array; any
			// other type throws InvalidCastException.
			data = (byte[])DecodedItem;
		}
		// The stride is derived from the chosen width; for width 100, a 24-bit row holds 300 pixel
		// bytes before any padding the helper adds.
		return new ImageData(width, height, data, TimeStamp, 24, BitMath.CalculateStride(width, 24));
	}

	protected FrameImageDecoder(IReferencedBytes bytes)
		: base(bytes)
	{
	}

	protected void PrepareYCbCrBuffer()
	{
		// Locks on the instance so the acquire, resize and update steps on the shared buffer
		// cannot interleave with another thread preparing the same frame.
		lock (this)
		{
			// Without a pool, the null-conditional call assigns null, and EnsureBufferSize
			// receives a null reference to fill.
			yCbCrData = YCbCrBuffers?.Acquire();
			// Sizes the buffer from RenderWidth and RenderHeight, so it should run after the
			// render size is set and IsAvailable is true, or both dimensions are 0.
			FrameConverter.EnsureBufferSize(RenderWidth, RenderHeight, McPixelFormats.YCbCr420, ref yCbCrData);
			// Writes back the buffer reference passed by ref, since EnsureBufferSize may have
			// replaced it.
			YCbCrBuffers?.Update(yCbCrData);
		}
	}

	protected void PrepareBgrBuffer()
	{
		lock (this)
		{
			bgrData = BgrBuffers?.Acquire();
			// Same acquire, resize and write-back order as the YCbCr buffer, but for the Bgr24
			// layout.
			FrameConverter.EnsureBufferSize(RenderWidth, RenderHeight, McPixelFormats.Bgr24, ref bgrData);
			BgrBuffers?.Update(bgrData);
		}
	}
}
internal class DecodingDefaults : KnownFrameDecodings
{
	/// <summary>
	/// A public static field, not a constant, so any code can change this default at run time for
	/// every reader.
	/// </summary>
	public static FrameDecodings DefaultDecoding2 = FrameDecodings.Partly;
}
