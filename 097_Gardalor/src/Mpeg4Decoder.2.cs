/*
 * Wraps a native MPEG-4 decoder whose state lives in six opaque handles, created by Initialize
 * from the stream header and freed by ReleaseNativeResources. Initialize also derives the 8-pixel
 * block grid that sizes every per-call buffer, so it must succeed before any decode call. All four
 * decode methods call the same native DecodeFrame. Mode 1 is a full decode that copies the picture
 * out, while mode 2 is a partial one that returns only per-block side data. Two of them also
 * report a one-byte frame flag. Initialization and release share a lock, but the decode paths read
 * the handles without it.
 */
using System;
using Gardalor;
using System.Runtime.InteropServices;

/// <summary>
/// Декодер Mpeg4, работающий через нативную библиотеку
/// </summary>
internal class Mpeg4Decoder : DecodeContext2, IDisposable
	{
	/// <summary>
	/// Объект, на котором осуществляется синхронизация методов инициализации и деинициализации декодера
	/// </summary>
	private readonly object _mDecoderSynchObject = new object();
	/// <summary>
	/// Native handles owned by this instance; they are valid only while _mIsDecoderInited is true,
	/// and after release they hold whatever CloseDecoder leaves in them.
	/// </summary>
	private IntPtr _mNativeState1 = IntPtr.Zero;
	private IntPtr _mNativeState2 = IntPtr.Zero;
	private IntPtr _mNativeState3 = IntPtr.Zero;
	private IntPtr _mNativeState4 = IntPtr.Zero;
	private IntPtr _mNativeState5 = IntPtr.Zero;
	private IntPtr _mNativeState6 = IntPtr.Zero;
	//VOL bitstream as byte array
	private byte[] _mbVolBitstream2;
	/// <summary>
	/// Blocks in the padded grid, one coefficient per block; the quarter count sizes extraBytes at
	/// six bytes per four blocks.
	/// </summary>
	private int _mBlockCount;
	private int _mQuarterBlockCount;
	/// <summary>
	/// Set only by a successful Initialize and cleared by ReleaseNativeResources, so the native
	/// close runs at most once per initialization.
	/// </summary>
	private bool _mIsDecoderInited;
	private bool _mIsDisposed;
	/// <summary>
	/// Конструктор класса
	/// </summary>
	public Mpeg4Decoder()
		: base()
		{ }
	/// <summary>
	/// Returns the last header passed to Initialize, whether or not that initialization succeeded.
	/// </summary>
	public override byte[] ExtraData
		{
		get { return _mbVolBitstream2; }
		}
	public override bool IsInitialized
		{
		get { return _mIsDecoderInited; }
		}
	/// <summary>
	/// Finalizer path: releases native state when Dispose was never called.
	/// </summary>
	~Mpeg4Decoder()
		{
		Dispose(false);
		}
	/// <summary>
	/// Освобождает все ресурсы, используемые декодером
	/// </summary>
	public void Dispose()
		{
		Dispose(true);
		GC.SuppressFinalize(this);
		}
	/// <summary>
	/// Инициализирует декодер по данным заголовка потока
	/// </summary>
	/// <param name="vol_bitstream">Данные заголовка видеопотока</param>
	/// <returns>
	/// Результат инициализации декодера - 
	/// 0 при успешной инициализации, ненулевое значение - в случае ошибки инициализации
	/// </returns>
	public override unsafe int Initialize(byte[] vol_bitstream)
		{
		// The lock keeps a release and a new initialization from interleaving with another thread
		// doing either.
		lock (_mDecoderSynchObject)
			{
			_mbVolBitstream2 = vol_bitstream;
			// Если декодер инициализирован - выполним его деинициализацию
			ReleaseNativeResources();
			IntPtr state1 = IntPtr.Zero;
			IntPtr state2 = IntPtr.Zero;
			IntPtr state3 = IntPtr.Zero;
			IntPtr state4 = IntPtr.Zero;
			IntPtr state5 = IntPtr.Zero;
			IntPtr state6 = IntPtr.Zero;
			int status;
			fixed (byte* VOLBitstream_byte = vol_bitstream)
				{
				// Handles go into locals and are copied to the fields only on status 0, so a
				// failed attempt leaves the released handles in place.
				status = Mpeg4Native.InitDecoder(VOLBitstream_byte, (uint)vol_bitstream.Length,
					&state1, &state2, &state3, &state4, &state5, &state6);
				}
			if (status == 0)
				{
				// Читаем размерность декодированного кадра
				_mVideoImageWidth = Mpeg4Native.GetFrameWidth(&state2);
				_mVideoImageHeight = Mpeg4Native.GetFrameHeight(&state2);
				// Example: a width of 100 gives 12 full blocks plus a partial one, so 13, then
				// bumped to 14 for evenness; a height of 72 gives exactly 9, bumped to 10.
				// Evenness is enforced after rounding up as well.
				_mBlocksWidth = _mVideoImageWidth >> 3;
				if (_mVideoImageWidth % 8 > 0)
					_mBlocksWidth++;
				if (_mBlocksWidth % 2 > 0)
					_mBlocksWidth++;
				_mBlocksHeight = _mVideoImageHeight >> 3;
				if (_mVideoImageHeight % 8 > 0)
					_mBlocksHeight++;
				if (_mBlocksHeight % 2 > 0)
					_mBlocksHeight++;
				Mpeg4Native.InitFrameBuffers(&state4);
				// With a 14x10 grid: 140 blocks and 35 quarter blocks, so each decode allocates
				// 140 coefficients and 210 extra bytes.
				_mBlockCount = _mBlocksWidth * _mBlocksHeight;
				_mQuarterBlockCount = _mBlockCount >> 2;
				_mNativeState1 = state1;
				_mNativeState2 = state2;
				_mNativeState3 = state3;
				_mNativeState4 = state4;
				_mNativeState5 = state5;
				_mNativeState6 = state6;
				_mIsDecoderInited = true;
				}
			return status;
			}
		}
	/// <summary>
	/// Выполняет полное декодирование видеокадра
	/// </summary>
	unsafe public override bool DecodeFrame(IReferencedBytes referencedBytes, ref VideoRequiredTypes requiredTypes,
		ref FrameBuffer outputFrame, ref PacketBuffer outputPacket, FrameSize frameSize)
		{
		// Handles are read once into locals because their addresses are passed to native code; any
		// change the native call makes to these copies is not written back. state4 is used only by
		// InitFrameBuffers and CloseDecoder.
		IntPtr state1 = _mNativeState1;
		IntPtr state2 = _mNativeState2;
		IntPtr state3 = _mNativeState3;
		IntPtr state5 = _mNativeState5;
		IntPtr state6 = _mNativeState6;
		byte* decodedData;
		uint decodedSize;
		short[] coefficients = new short[_mBlockCount];
		byte[] extraBytes = new byte[_mQuarterBlockCount * 6];
		byte[] arrForUse = null;
		// A pooled buffer is taken from the provider when one is set; otherwise width*height*3/2
		// block-grid bytes are allocated, 210 for a 14x10 grid.
		if (_outputYUVBuffers != null)
			{
			arrForUse = _outputYUVBuffers._GetFromProvider();
			}
		if (arrForUse == null)
			{
			arrForUse = new byte[_mBlocksWidth * _mBlocksHeight * 3 / 2];
			}
		int status;
		// The frame flag goes into a throwaway array here; DecodeFrameWithFlag is the variant that
		// keeps it.
		fixed (byte* flagPin = new byte[1])
		fixed (byte* bufPin = &referencedBytes.Buffer[referencedBytes.Offset], extraBytesPin = extraBytes, arrForUsePin = &arrForUse[0])
		fixed (short* coefficientsPin = coefficients)
			{
			status = Mpeg4Native.DecodeFrame(bufPin, (uint)referencedBytes.Length,
				&state1, &state2, &state3, &state5, &state6, &decodedData, &decodedSize,
				1, coefficientsPin, extraBytesPin, arrForUsePin, flagPin);
			}
		if (status == 0)
			{
			// Offset and Length carry the block-grid width and height, not byte positions,
			// alongside the per-block extra bytes.
			outputPacket.ExtraBytes = extraBytes;
			outputPacket.Offset = _mBlocksWidth;
			outputPacket.Length = _mBlocksHeight;
			// The output array is reused when its length equals the native size, otherwise
			// replaced; decodedData points into native memory, so the bytes are copied out.
			if (outputFrame.Data == null || outputFrame.Data.Length != decodedSize)
				{
				outputFrame.Data = new byte[(int)decodedSize];
				}
			Marshal.Copy((IntPtr)decodedData, outputFrame.Data, 0, outputFrame.Data.Length);
			// Both Pts and Dts receive the picture dimensions.
			outputFrame.Pts = new FrameSize(_mVideoImageWidth, _mVideoImageHeight);
			outputFrame.Dts = new FrameSize(_mVideoImageWidth, _mVideoImageHeight);
			outputFrame.PixelFormat = _mPixelFormat;
			}
		return status == 0;
		}
	/// <summary>
	/// Выполняет полное декодирование видеокадра с получением флага кадра
	/// </summary>
	unsafe public override bool DecodeFrameWithFlag(IReferencedBytes referencedBytes, ref VideoRequiredTypes requiredTypes,
		ref FrameBuffer outputFrame, ref PacketBuffer outputPacket, FrameSize frameSize)
		{
		// Same steps as DecodeFrame, except that the frame flag byte is kept and stored in
		// outputPacket.Flags on success.
		IntPtr state1 = _mNativeState1;
		IntPtr state2 = _mNativeState2;
		IntPtr state3 = _mNativeState3;
		IntPtr state5 = _mNativeState5;
		IntPtr state6 = _mNativeState6;
		byte* decodedData;
		uint decodedSize;
		short[] coefficients = new short[_mBlockCount];
		byte[] arrForUse = null;
		if (_outputYUVBuffers != null)
			{
			arrForUse = _outputYUVBuffers._GetFromProvider();
			}
		if (arrForUse == null)
			{
			arrForUse = new byte[_mBlocksWidth * _mBlocksHeight * 3 / 2];
			}
		byte[] frameFlag = new byte[1];
		byte[] extraBytes = new byte[_mQuarterBlockCount * 6];
		int status;
		fixed (byte* frameFlagPin = frameFlag)
		fixed (short* coefficientsPin = coefficients)
		fixed (byte* bufPin = &referencedBytes.Buffer[referencedBytes.Offset], extraBytesPin = extraBytes, arrForUsePin = arrForUse)
			{
			status = Mpeg4Native.DecodeFrame(bufPin, (uint)referencedBytes.Length,
				&state1, &state2, &state3, &state5, &state6, &decodedData, &decodedSize,
				1, coefficientsPin, extraBytesPin, arrForUsePin, frameFlagPin);
			}
		if (status == 0)
			{
			outputPacket.ExtraBytes = extraBytes;
			outputPacket.Offset = _mBlocksWidth;
			outputPacket.Length = _mBlocksHeight;
			outputPacket.Flags = frameFlag[0];
			if (outputFrame.Data == null || outputFrame.Data.Length != decodedSize)
				{
				outputFrame.Data = new byte[(int)decodedSize];
				}
			Marshal.Copy((IntPtr)decodedData, outputFrame.Data, 0, outputFrame.Data.Length);
			outputFrame.Pts = new FrameSize(_mVideoImageWidth, _mVideoImageHeight);
			outputFrame.Dts = new FrameSize(_mVideoImageWidth, _mVideoImageHeight);
			outputFrame.PixelFormat = _mPixelFormat;
			}
		return status == 0;
		}
	/// <summary>
	/// Выполняет частичное декодирование видеокадра
	/// </summary>
	unsafe public override bool DecodeFrameSimple(IReferencedBytes referencedBytes, ref VideoRequiredTypes requiredTypes,
		ref PacketBuffer outputPacket)
		{
		IntPtr state1 = _mNativeState1;
		IntPtr state2 = _mNativeState2;
		IntPtr state3 = _mNativeState3;
		IntPtr state5 = _mNativeState5;
		IntPtr state6 = _mNativeState6;
		byte* decodedData;
		uint decodedSize;
		short[] coefficients = new short[_mBlockCount];
		byte[] extraBytes = new byte[_mQuarterBlockCount * 6];
		byte[] arrForUse = null;
		if (_outputYUVBuffers != null)
			{
			arrForUse = _outputYUVBuffers._GetFromProvider();
			}
		if (arrForUse == null)
			{
			arrForUse = new byte[_mBlocksWidth * _mBlocksHeight * 3 / 2];
			}
		int status;
		fixed (byte* flagPin = new byte[1])
		fixed (byte* bufPin = &referencedBytes.Buffer[referencedBytes.Offset], extraBytesPin = extraBytes, arrForUsePin = &arrForUse[0])
		fixed (short* coefficientsPin = coefficients)
			{
			// Mode 2 decodes partially: no picture is copied out, only the extra bytes.
			status = Mpeg4Native.DecodeFrame(bufPin, (uint)referencedBytes.Length,
				&state1, &state2, &state3, &state5, &state6, &decodedData, &decodedSize,
				2, coefficientsPin, extraBytesPin, arrForUsePin, flagPin);
			}
		if (status == 0)
			{
			outputPacket.ExtraBytes = extraBytes;
			}
		// The grid size is written even when decoding fails, while ExtraBytes changes only on
		// success.
		outputPacket.Offset = _mBlocksWidth;
		outputPacket.Length = _mBlocksHeight;
		return status == 0;
		}
	/// <summary>
	/// Выполняет частичное декодирование видеокадра с получением флага кадра
	/// </summary>
	unsafe public override bool DecodeFrameWithCachedTables(IReferencedBytes referencedBytes, ref VideoRequiredTypes requiredTypes,
		ref PacketBuffer outputPacket)
		{
		// Partial-mode counterpart of DecodeFrameWithFlag: mode 2, plus the frame flag in
		// outputPacket.Flags on success.
		IntPtr state1 = _mNativeState1;
		IntPtr state2 = _mNativeState2;
		IntPtr state3 = _mNativeState3;
		IntPtr state5 = _mNativeState5;
		IntPtr state6 = _mNativeState6;
		byte* decodedData;
		uint decodedSize;
		short[] coefficients = new short[_mBlockCount];
		byte[] arrForUse = null;
		if (_outputYUVBuffers != null)
			{
			arrForUse = _outputYUVBuffers._GetFromProvider();
			}
		if (arrForUse == null)
			{
			arrForUse = new byte[_mBlocksWidth * _mBlocksHeight * 3 / 2];
			}
		byte[] frameFlag = new byte[1];
		byte[] extraBytes = new byte[_mQuarterBlockCount * 6];
		int status;
		fixed (byte* frameFlagPin = frameFlag)
		fixed (short* coefficientsPin = coefficients)
		fixed (byte* bufPin = &referencedBytes.Buffer[referencedBytes.Offset], extraBytesPin = extraBytes, arrForUsePin = arrForUse)
			{
			status = Mpeg4Native.DecodeFrame(bufPin, (uint)referencedBytes.Length,
				&state1, &state2, &state3, &state5, &state6, &decodedData, &decodedSize,
				2, coefficientsPin, extraBytesPin, arrForUsePin, frameFlagPin);
			}
		if (status == 0)
			{
			outputPacket.ExtraBytes = extraBytes;
			outputPacket.Flags = frameFlag[0];
			}
		outputPacket.Offset = _mBlocksWidth;
		outputPacket.Length = _mBlocksHeight;
		return status == 0;
		}

	#region <---------- Освобождение ресурсов декодера  ---------->
	/// <summary>
	/// Выполняет закрытие декодера
	/// </summary>
	public override unsafe void ReleaseNativeResources()
		{
		lock (_mDecoderSynchObject)
			{
			if (_mIsDecoderInited)
				{
				IntPtr state1 = _mNativeState1;
				IntPtr state2 = _mNativeState2;
				IntPtr state3 = _mNativeState3;
				IntPtr state4 = _mNativeState4;
				IntPtr state5 = _mNativeState5;
				IntPtr state6 = _mNativeState6;
				// CloseDecoder receives the handles by address, and the fields take back whatever
				// it leaves in them.
				Mpeg4Native.CloseDecoder(&state1, &state2, &state3, &state4, &state5, &state6);
				_mNativeState1 = state1;
				_mNativeState2 = state2;
				_mNativeState3 = state3;
				_mNativeState4 = state4;
				_mNativeState5 = state5;
				_mNativeState6 = state6;
				// Сбрасываем флаг, чтобы не закрывать 2 раза
				_mIsDecoderInited = false;
				}
			}
		}
	/// <summary>
	/// The disposing argument is not consulted: explicit and finalizer paths both release native
	/// state. Any exception is logged instead of thrown, and the object is marked disposed so later
	/// calls do nothing.
	/// </summary>
	private void Dispose(bool disposing)
		{
		if (!_mIsDisposed)
			{
			try
				{
				ReleaseNativeResources();
				}
			catch (Exception ex)
				{
				AppLogger.LogError(ex, "Ошибка в очистке ресурсов Mpeg4 декодера. Попробуйте для данного потока использовать альтернативный декодер");
				}
			_mIsDisposed = true;
			}
		}
	#endregion
	}
