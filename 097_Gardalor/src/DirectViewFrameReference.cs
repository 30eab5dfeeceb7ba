/*
 * Wraps an already decoded frame as a counted handle: info queries read the wrapped frame, and
 * drawing goes through the decoder's direct-view service. Every copy adds one consumer to the
 * shared frame before wrapping it, and Dispose removes one. Each handle handed out must therefore
 * be disposed once to keep the count balanced.
 */
using System;
using System.Windows;
using Gardalor;
using Gardalor.DirectView.Base;
using Gardalor.DirectView.Decoder;

/// <summary>
/// Прокси для декодированного ReferencedData
/// </summary>
partial class DirectViewFrameReference : IDisposable, DecodedFrameInfo, _FSvFFH9IGUD45hibnSSPtsh2IEp, IReferencedData, IFrameSnapshot, GpuFrame
{
    /// <summary>
    /// Returns null when the constructor got no direct-view service for the frame's decoder, and
    /// DrawTo treats null as nothing drawn.
    /// </summary>
    public IDirectViewDeviceBuffer GetDirectViewBuffer(Int32Rect viewPortRect)
    {
        return _directViewDecoderService?.QueryFrame(viewPortRect);
    }

	private readonly IDirectViewDecoderService _directViewDecoderService;
	/// <summary>
	/// Раскодированный видеокадр Gardalor
	/// </summary>
	private DecodedFrameBase _frame;

	/// <summary>
	/// Флаг удалённости, это флаг вызова Dispose
	/// </summary>
	private volatile bool _isDisposed;

	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="vFrame">Раскодированный видеокадр (он уже существует)</param>
	public DirectViewFrameReference(DecodedFrameBase vFrame)
	{
		// The consumer count is not raised here; CreateCopy raises it before calling this
		// constructor, so the new handle owns that count.
		_frame = vFrame ?? throw new ArgumentNullException(nameof(vFrame));

        // A frame whose decoder is not a DecoderBase is rejected with an exception. The service
        // query below may still yield null.
        if (_frame._Ut8LBqopraPoRFdQe8HOu6nZMdF() is DecoderBase decoderBase)
        {
            _directViewDecoderService = (IDirectViewDecoderService)decoderBase._qPzUVAZwfbC3OqL4Pv4H2AQZpQC(typeof(IDirectViewDecoderService));
        }
        else
        {
            throw new NullReferenceException(nameof(decoderBase));
        }
	}
	
	/// <see cref="IDisposable.Dispose"/>
	public void Dispose()
	{
		if (_isDisposed)
			return;

		// When this frame flag is false, nothing is released and the handle stays undisposed, so a
		// later Dispose tries again.
		if (_frame._go3xPSSDEixPxkO8z6OgbRuiLEg)
		{
			_isDisposed = true;
		    _frame.DelConsumers(1);
			// With the frame cleared, any accessor below called after Dispose throws
			// NullReferenceException.
			_frame = null;
		}
	}

	public DecodedFrameInfo CreateTypedCopy()
	{
		// The cast holds because the copy is a DirectViewFrameReference, which implements
		// DecodedFrameInfo.
		return (DecodedFrameInfo)CreateReferencedCopy();
	}

	#region Реализация IReferencedData (создание копии, вызывает Add/DelConsumers)
	
	/// <see cref="IReferencedData.CreateReferencedCopy"/>
	public IReferencedData CreateReferencedCopy()
	{
		return GetSharedCopy();
	}

	#endregion // интерфейс IReferencedData

	#region Реализация DecodedFrameInfo --- прокси с информацией

    public int OffsetX() =>
        _frame._JFMEUFjDSfCeP3vUgUp3WZlzRYO;

	public int OffsetY() =>
        _frame._AAHs8TI1CB8D0B2lJv3pbL0AE1n;

	public IFrameSnapshot AcquireHandle() =>
        CreateCopy();

	public bool DrawTo(IFrameDisplay display)
	{
		// Asks for the whole frame from the origin; an 800x600 frame requests the rect (0, 0, 800,
		// 600).
		var viewPortRect = new Int32Rect(0, 0, Width, Height);
		var directViewBuffer = GetDirectViewBuffer(viewPortRect);
        if (directViewBuffer is null)
        {
            return false;
        }

		return display.DisplayTexture(TimeStamp, directViewBuffer);
	}

	/// <summary>
	/// The request is ignored, so the result matches AcquireHandle.
	/// </summary>
	public IFrameSnapshot AcquireFilteredHandle(IFrameRequest request)
	{
		return CreateCopy();
	}

    public bool IsComplete() =>
        true;

	public int FrameWidth() =>
        _frame.Width;

	public int FrameHeight() =>
        _frame.Height;

	public int RowStride() =>
        _frame._y7GcO15ZV40QgUGpxK2kwsmR3hM;

	public McPixelFormats FramePixelFormat() =>
        _frame.Format;

	public Guid SourceId() =>
        _frame._vSjvne6uiLQ4xmF5Vf9AqaZ0sLg;

	public DateTime CaptureTime() =>
        _frame._jxV6KSQsktBBOrlRYoKcJnhjfOK;

    public bool IsEncodedFrame() =>
		DecoderRegistry._tverl9SNlmJPckCIXLymHs151Dh(_frame._NYLJ3oKxZUweyQZ7sPLPYcGLV4b);

    public DateTime ReceivedTime() =>
		_frame._ph1rOpULuGaNZbQCJSXqs127ahP;

    public byte[] RawData =>
		_frame._YHJbRu7z2Vx3VRtUqiiC4os4K6g as Byte[];

	public System.Drawing.Bitmap ToBitmap() =>
        _frame._ZSqC7HjLIAJv3HTCziXqh92eWNu();

	public FrameEncodingFormats EncodingFormat() =>
		_frame._NYLJ3oKxZUweyQZ7sPLPYcGLV4b;

	public int FrameSize() =>
        _frame._Hp7fEsdhdmjl98YgGIrkgVKafCq;

	public _FSvFFH9IGUD45hibnSSPtsh2IEp GetSharedCopy() =>
        CreateCopy();

	public VideoRequiredTypes RequiredDataKinds() =>
        _frame._HUsAH3xw8ZVcFeSpWOaDgPyuaEK;

	public VideoRequiredTypes AdditionalDataKinds() =>
        _frame._1JeWdqDb5ybi6Jf4BH3sejsKJrR;

	/// <summary>
	/// True only if the format passes the registry check and BlurLevel is among the required kinds;
	/// without BlurLevel the result is false for any format.
	/// </summary>
	public bool IsRefreshRequired() =>
		DecoderRegistry._nnJhc9jfVtQVpOpqmoUTBU90qXK(_frame._NYLJ3oKxZUweyQZ7sPLPYcGLV4b)
			&& (_frame._HUsAH3xw8ZVcFeSpWOaDgPyuaEK & VideoRequiredTypes.BlurLevel) == VideoRequiredTypes.BlurLevel;

    /// <summary>
    /// Gives the decoder's rate only when the format passes the same registry check and the decoder
    /// is a DecoderBase, otherwise 0; MaxCoveredArea follows the same rule.
    /// </summary>
    public double FrameRate()
    {
        if (DecoderRegistry._nnJhc9jfVtQVpOpqmoUTBU90qXK(_frame._NYLJ3oKxZUweyQZ7sPLPYcGLV4b))
        {
            if (_frame._Ut8LBqopraPoRFdQe8HOu6nZMdF() is DecoderBase jpegFrameDataContainer)
                return jpegFrameDataContainer._vfZqBJ4c5JSUTbto8Q7saJMCqZx;
        }

        return 0;
    }

    public double MaxCoveredArea()
    {
        if (DecoderRegistry._nnJhc9jfVtQVpOpqmoUTBU90qXK(_frame._NYLJ3oKxZUweyQZ7sPLPYcGLV4b))
        {
            if (_frame._Ut8LBqopraPoRFdQe8HOu6nZMdF() is DecoderBase jpegFrameDataContainer)
                return jpegFrameDataContainer._pewtHI9hhwWLoymV9hSjhhqgpCF;
        }

        return 0;
    }

    public int EncodedLength() =>
		_frame._5tdhzEeahKGhDbwq4fhKaBbSxc5.Length;

	#endregion

	#region Частные методы

	/// <summary>
	/// Получить копию с декодированным видеокадром
	/// </summary>
	/// <returns>Копия видеокадра</returns>
	private DirectViewFrameReference CreateCopy()
	{
		// The count is raised first, and the new handle's Dispose later releases it.
		_frame.AddConsumers(1);
		return new DirectViewFrameReference(_frame);
	}

	#endregion // частные методы
}
