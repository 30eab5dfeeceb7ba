/*
 * An H.264 decoder that decodes on the video card and reports its performance to a DXVA
 * controller. Initialization first runs the wrapper's CPU init to learn the frame size, checks
 * that size against the configured limits, rejects remote desktop sessions, then creates a
 * Direct3D device on the process main window and starts GPU decoding; any failure marks the stream
 * as incompatible with the controller. Each decode is timed, the timings feed average and maximum
 * statistics, and at most once per interval the controller receives the average time, frame size
 * and pixel rate. When the wrapper reports hardware use it is published, under a lock, as the
 * direct view service that GetDecoderExtension hands out, and the device is disposed when
 * resources are released.
 */
using System;
using System.Diagnostics;
using System.Linq;

using Gardalor;
using QuabeTec.CodecWrapper;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.Frames;
using Gardalor.DirectView.Decoder;
using Gardalor.Util;

/// <summary>
/// H264-декодер на базе видеокарты.
/// </summary>
internal class GpuH264Decoder : H264DecoderBase, IDecoderExtension
{
    #region private fields
    /// <summary>
    /// Сервис вывода декодированного кадра на видеокарте.
    /// </summary>
    private IDirectViewDecoderService _directViewDecoderService;
    /// <summary>
    /// Идентификатор декодируемого потока.
    /// </summary>
    private readonly DecodingStreamId _decodingStreamId;
    /// <summary>
    /// Контроллер режима работы dxva.
    /// </summary>
    private readonly DxvaController _dxvaController;
    /// <summary>
    /// Поставщик информации о режиме работы dxva.
    /// </summary>
    private readonly DecoderSettings _dxvaInfoProvider;
    /// <summary>
    /// Значение гарантированного управления видеокартной режимом DXVA.
    /// </summary>
    private int _tickForVendorCnt;
    /// <summary>
    /// Minimum time in milliseconds between two reports to the DXVA controller.
    /// </summary>
    private const int _checkTimeoutMSecs = 3000;

    /// <summary>
    /// Average decode time in milliseconds; keeps its previous value, initially 0, until the
    /// statistics are current.
    /// </summary>
    private double _avgTotalDecodeTimeMs;
    /// <summary>
    /// Максимальное время декодирования изображения
    /// </summary>
    private double _maxTotalDecodeTimeMs;
    /// <summary>
    /// Устройство вывода на видеокарте.
    /// </summary>
    private Direct3DDeviceWrapper _gpuDirectViewDevice;
    /// <summary>
    /// Объект блокировки, используемый потоками для зашиты переменной _directViewDecoderService.
    /// </summary>
    private readonly object _dvdsLockObj = new object();

    #endregion

    /// <summary>
    /// Среднее время декодирования кадра в мс.
    /// </summary>
    public override double AverageFrameDecodingTimeMs { get { return _avgTotalDecodeTimeMs; } }
    /// <summary>
    /// Максимальное время декодирования кадра в мс.
    /// </summary>
    public override double MaximumFrameDecodingTimeMs { get { return _maxTotalDecodeTimeMs; } }

    #region private readonly fields

    /// <summary>
    /// Время декодирования кадров.
    /// </summary>
    private readonly DoubleFlowStatistics _doubleFlowStatistics = new DoubleFlowStatistics(300, 5, 0);

    /// <summary>
    /// Столбчатая статистика времени последних кадров
    /// </summary>
    private readonly DateTimeFlowStatistics _dateTimeFlowStatistics = new DateTimeFlowStatistics(5000d, 5, 0);

    #endregion

    /// <summary>
    /// Конструктор.
    /// Декодер отображения на видеокарте.
    /// </summary>
    /// <param name="decodingStreamId">Идентификатор декодируемого потока.</param>
    /// <param name="decodingSubscriberParams">Параметры декодирования.</param>
    /// <param name="dxvaInfoProvider">Поставщик информации о режиме работы dxva.</param>
    /// <param name="dxvaController">Контроллер режима работы dxva.</param>
    /// <param name="decoderFabric">Фабрика декодеров.</param>
    public GpuH264Decoder(DecodingStreamId decodingStreamId, DecodingSubscriberParams decodingSubscriberParams,
        DecoderSettings dxvaInfoProvider, DxvaController dxvaController, ICodecWrapperDecoderFabric decoderFabric)
        : base(decoderFabric, decodingSubscriberParams)
    {
        // The check runs only after the base constructor has already received the same argument.
        if (null == decodingSubscriberParams)
        {
            throw new ArgumentNullException("decodingSubscriberParams");
        }

        // This decoder accepts only subscribers that asked for video card decoding; anything else
        // is rejected as out of range.
        if (!decodingSubscriberParams.IsUseVideoCardDecoding)
        {
            throw new ArgumentOutOfRangeException("decodingSubscriberParamsIsUseVideoCardDecoding");
        }

        if (null == dxvaInfoProvider)
        {
            throw new ArgumentNullException("dxvaInfoProvider");
        }

        if (null == dxvaController)
        {
            throw new ArgumentNullException("dxvaController");
        }
        _decodingStreamId = decodingStreamId;
        _dxvaController = dxvaController;
        _dxvaInfoProvider = dxvaInfoProvider;
    }
    #region override

    /// <summary>
    /// Инициализация.
    /// </summary>
    /// <param name="initParam">Параметр инициализации.</param>
    protected override int InitCore(byte[] initParam)
    {
        var ret = 0;
        try
        {
            // CPU init runs first so that FrameWidth and FrameHeight are known for the size check
            // before any GPU resource is created.
            ret = DecoderWrapper.InitCpu(initParam);
            // Zero or negative sizes fail, as does anything above the configured maximum width or
            // height.
            if (!IsCorrectVideoSize(DecoderWrapper.FrameWidth, DecoderWrapper.FrameHeight))
            {
                throw new GardalorException(string.Format("Stream not supported {0}{1}",
                    DecoderWrapper.FrameWidth, DecoderWrapper.FrameHeight));
            }
            if (RemoteSessionChecker.IsRdpSessionActive())
            {
                throw new GardalorException("Rdp session active");
            }

            var mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
            _gpuDirectViewDevice = new Direct3DDeviceWrapper(mainWindowHandle);
            // The same device object is passed for both wrapper parameters, and its result
            // overwrites the CPU init result.
            ret = DecoderWrapper.InitGpu(_gpuDirectViewDevice, _gpuDirectViewDevice);
            // Initialization counts as failed only when the GPU init returned 0 and the wrapper
            // also reports that it is not initialized.
            if (0 == ret && !DecoderWrapper.IsInit)
            {
                throw new GardalorException("decoderInitResult == 0");
            }
        }
        catch (Exception e)
        {
            // Every failure in this block, including the size and remote session checks, marks the
            // stream as incompatible before logging.
            _dxvaController.AddIncompatibleStream(_decodingStreamId);
            LogManager.ThrowIfMarkedOrLog((e),
                "Невозможно инициализировать декодирование H264 на видекокарте. Попробуйте использовать альтернативный декодер для данного потока");
        }
        return ret;
    }

    /// <summary>
    /// Декодирование закодированного буфера.
    /// </summary>
    /// <param name="frameBuffer">Закодированный буфер.</param>
    /// <param name="inputParams">Входные параметры.</param>
    /// <param name="decodingOutputParamsInner">Выходные параметры.</param>
    /// <returns>Статус.</returns>
    protected override DecodeStatus DecodeCore(FrameInput frameBuffer,
        DecodeParams inputParams, ref DecodeContext decodingOutputParamsInner)
    {
        DecodeStatus decodeStatus = DecodeStatus.Error;
        try
        {
            var requiredTypes = inputParams.RequiredVideoTypes;
            // была ли [от декодера] запрошена индексация
            var needImageProcessing = ConsumeRequiredFlag(ref requiredTypes);
            IDirectViewDecoderService directViewDecoderServiceTmp = null;
            // Only the wrapper call is timed, and failed decodes are measured and counted like
            // successful ones.
            var t1 = DateTime.UtcNow;
            byte[] gpuTimeInfo = null;
            // I-frames and P-frames are passed as reference frames; any other type is passed as
            // non-reference.
            var bIsReference = frameBuffer.FrameType == VideoCodecFrameType.P
                || frameBuffer.FrameType == VideoCodecFrameType.I;
            var streamBuf = frameBuffer.Buffer;
            var decodeRes = DecoderWrapper.DecodeBuffer(
                bIsReference, streamBuf, ref requiredTypes,
                ref decodingOutputParamsInner.ImageProcessingOptions, ref gpuTimeInfo);
            _dateTimeFlowStatistics.Add(t1);
            var gpuDecodingTimeMs = (DateTime.UtcNow - t1).TotalMilliseconds;
            _doubleFlowStatistics.Add(gpuDecodingTimeMs);
            // Average and maximum are copied only while the statistics are current within 5000 ms;
            // otherwise the previously published values remain.
            if (_doubleFlowStatistics.IsStatisticsActual(5000))
            {
                _avgTotalDecodeTimeMs = _doubleFlowStatistics.Avg; ;
                _maxTotalDecodeTimeMs = _doubleFlowStatistics.Max;
            }

            // The helper updates the tick by reference, so this block runs at most once every 3000
            // ms no matter how many frames arrive.
            if (TickCountHelper.IsEnoughTimePassed(ref _tickForVendorCnt, _checkTimeoutMSecs))
            {
                var decoderResultSize = new Int32Size(DecoderWrapper.FrameWidth, DecoderWrapper.FrameHeight);
                // Used when the frame time statistics are not current. Example: 1920 x 1080 x 25
                // fps = 51,840,000 pixels per second, sent as 51.84.
                var fps = 25d;
                if (_dateTimeFlowStatistics.IsStatisticsActual(5000))
                {
                    fps = _dateTimeFlowStatistics.Fps;
                }
                var pixelrate = DecoderWrapper.FrameWidth * DecoderWrapper.FrameHeight * fps;
                // A zero or negative product is reported as 0.
                var mpixelrate = pixelrate > 0 ? (pixelrate / 1000000d) : 0;
                // гарантированно отправляем контроллеру dxva информацию раз в интервал
                _dxvaController.SetResultsForVendor(_decodingStreamId,
                    _avgTotalDecodeTimeMs, decoderResultSize,
                    mpixelrate);
            }

            // Without hardware decoding the temporary stays null, so the published service is
            // cleared.
            if (DecoderWrapper.IsHwUsed)
            {
                directViewDecoderServiceTmp = DecoderWrapper;
            }
            if (decodeRes)
            {
                decodingOutputParamsInner.DecodeImageSize = new Int32Size(DecoderWrapper.FrameWidth, DecoderWrapper.FrameHeight);
                decodingOutputParamsInner.OriginalImageSize = new Int32Size(DecoderWrapper.FrameWidth, DecoderWrapper.FrameHeight);
                decodingOutputParamsInner.PixelFormat = PixelFormat;
                if (needImageProcessing)
                {
                    RequiredTypesHelper.ResetHead(ref decodingOutputParamsInner);
                    requiredTypes = requiredTypes | VideoRequiredTypes.ImageProcessing;
                }
                decodingOutputParamsInner.NeededVideoTypes = requiredTypes;
                decodeStatus = DecodeStatus.OK;
            }
            // The service is published whether or not the decode succeeded, and the lock keeps
            // GetDecoderExtension from reading it mid-update.
            lock (_dvdsLockObj)
            {
                _directViewDecoderService = directViewDecoderServiceTmp;
            }

        }
        catch (Exception e)
        {
            // Any failure here skips both the statistics report and the service update and leaves
            // the status at Error.
            LogManager.ThrowIfMarkedOrLog((e),
                "Декодирование H264 на видекокарте. Неудалось продекодироватькадр.Попробуйте использовать альтернативный декодер для данного потока");
        }
        return decodeStatus;
    }

    #endregion

    /// <summary>
    ///     Освобождает все ресурсы занятые объектом <see cref="T:System.Object"/>.
    /// </summary>
    protected override void OnResourcesReleased()
    {
       // The device exists only if InitCore reached its creation, hence the null-conditional call.
       _gpuDirectViewDevice?.Dispose();
    }

    #region implement DirectView.Decoder.Service.IDecoderExtension

    /// <summary>
    /// Returns the current direct view service, which may be null, for that interface type; this
    /// decoder for any other interface its type implements; and null for everything else.
    /// </summary>
    public override IDecoderExtension GetDecoderExtension(Type type)
    {
        IDecoderExtension decoderExtension = null;
        if (type == typeof(IDirectViewDecoderService))
        {
            lock (_dvdsLockObj)
            {
                decoderExtension = _directViewDecoderService;
            }
        }
        else if (GetType().GetInterfaces().Contains(type))
        {
            lock (_dvdsLockObj)
            {
                decoderExtension = this;
            }
        }
        return decoderExtension;
    }
    #endregion //implement DirectView.Decoder.Service.IDecoderExtension

    /// <summary>
    /// Проверка корректности размера видео.
    /// </summary>
    /// <param name="width">Ширина.</param>
    /// <param name="height">Высота.</param>
    /// <returns>True - корректный размер, иначе - false.</returns>
    private bool IsCorrectVideoSize(int width, int height)
    {
        // Both upper bounds are inclusive, so a frame exactly at the maximum width or height is
        // accepted.
        return width > 0 && height > 0
            && width <= _dxvaInfoProvider.Data.MaximumWidth
            && height <= _dxvaInfoProvider.Data.MaximumHeight;
    }
}
