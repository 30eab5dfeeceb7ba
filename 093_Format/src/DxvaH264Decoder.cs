/*
 * Decodes H264 on the video card through the codec created by H264DecoderBase, and falls back to a
 * software path by removing the DXVA strategy from the controller when setup fails. InitDecoder
 * first initializes the codec on the CPU so the frame size is known. It then rejects streams
 * larger than the provider's maximum and RDP sessions, and binds the GPU path to a
 * DirectViewWindow over the process main window. DecodeCore times each decode, reports throughput
 * to the controller at most every TimerLogPeriod, and publishes the codec as
 * IDirectViewDecoderService while hardware is in use. The published service is guarded by _sync,
 * and GetExtension reads it under the same lock.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Gardalor;
using QuabeTec.CodecWrapper;
using Gardalor.DirectView.Decoder;
using Gardalor.Util;

internal class DxvaH264Decoder : H264DecoderBase, IDecoderExtension
{
    /// <summary>
    /// Fed with the start time of every decode; its Fps drives the megapixel rate reported to the
    /// controller.
    /// </summary>
    private readonly DateTimeFlowStatistics _dateTimeFlowStatistics = new DateTimeFlowStatistics(5000, 5, 0);
    /// <summary>
    /// Fed with each decode duration in milliseconds; its Avg and Max are copied into _msPerFrame
    /// and _maxDecodeMs.
    /// </summary>
    private readonly DoubleFlowStatistics _doubleFlowStatistics =
        new DoubleFlowStatistics(300, 5, 0);
    /// <summary>
    /// Guards _directViewDecoderService, which the decode thread writes and GetExtension callers
    /// read.
    /// </summary>
    private readonly object _sync = new object();
    /// <summary>
    /// Holds Codec after a decode that used hardware and null after one that did not, so consumers
    /// see only a live hardware surface.
    /// </summary>
    private IDirectViewDecoderService _directViewDecoderService;
    private readonly DecoderHandle _decodingContext;
    private readonly DxvaController _directXVideoDecoderController;
    private readonly DxvaInfoProvider _dxvaInfoProvider;
    /// <summary>
    /// Passed by reference to IntervalGate.IsElapsed, which uses it to limit statistics reporting
    /// to one report per TimerLogPeriod.
    /// </summary>
    private int _lastAvgLogTickCount;
    private const int TimerLogPeriod = 3000;
    private double _maxDecodeMs;
    private double _msPerFrame;
    private DirectViewWindow _directViewWindow;

    [SpecialName]
    public override double AvgDecodeMs()
    {
        // Stays 0 until the duration statistics first report themselves actual, and then holds the
        // last average captured.
        return _msPerFrame;
    }

    [SpecialName]
    public override double MaxDecodeMs()
    {
        return _maxDecodeMs;
    }

    /// <summary>
    /// The base constructor creates Codec from the fabric before these checks run, so the checks
    /// here guard only this class's own state.
    /// </summary>
    public DxvaH264Decoder(DecoderHandle decodingContext, DecodingSubscriberParams decodingSubscriberParams,
        DxvaInfoProvider dxvaInfoProvider, DxvaController dxvaController, ICodecWrapperDecoderFabric decoderFabric)
        : base(decoderFabric, decodingSubscriberParams)
    {
        if (decodingSubscriberParams == null) { throw new ArgumentNullException("decodingSubscriberParams"); }
        // This decoder is only valid when video card decoding was requested; any other
        // configuration is rejected at construction.
        if (!decodingSubscriberParams.IsUseVideoCardDecoding) { throw new ArgumentOutOfRangeException("decodingSubscriberParamsIsUseVideoCardDecoding"); }
        if (dxvaInfoProvider == null) { throw new ArgumentNullException("dxvaInfoProvider"); }
        if (dxvaController == null) { throw new ArgumentNullException("dxvaController"); }
        _decodingContext = decodingContext;
        _directXVideoDecoderController = dxvaController;
        _dxvaInfoProvider = dxvaInfoProvider;
    }

    protected override int InitDecoder(byte[] specInitData)
    {
        int resultDecoderInit = 0;
        try
        {
            // The CPU init parses specInitData so that FrameWidth and FrameHeight are available
            // for the size check below.
            resultDecoderInit = Codec.InitCpu(specInitData);
            if (!CheckImageSizeAndProfileLvl(Codec.FrameWidth, Codec.FrameHeight))
            {
                throw new GardalorException(string.Format("Stream not supported {0}{1}", Codec.FrameWidth,
                    Codec.FrameHeight));
            }
            if (HardwareSupportChecker.IsRdpSessionActive())
            {
                throw new GardalorException("Rdp session active");
            }
            // The same DirectViewWindow, wrapping the process main window, is passed as both
            // arguments of InitGpu and is disposed in ReleaseResources.
            var handleWindowControl = Process.GetCurrentProcess().MainWindowHandle;
            _directViewWindow = new DirectViewWindow(handleWindowControl);
            resultDecoderInit = Codec.InitGpu(_directViewWindow, _directViewWindow);

            // A zero result is accepted only when the codec still reports itself initialized;
            // otherwise the catch block below handles the failure.
            if (resultDecoderInit == 0 && !Codec.IsInit)
                throw new GardalorException("decoderInitResult == 0");
        }
        catch (Exception e)
        {
            // Any init failure removes the DXVA strategy for this decoding context. The method
            // then returns the last value held by resultDecoderInit: 0 if InitCpu threw, otherwise
            // the InitCpu or InitGpu result.
            _directXVideoDecoderController.RemoveDxvaStrategyFromItem(_decodingContext);
            DecoderLog.LogWarning(e,
                "Невозможно инициализировать декодирование H264 на видекокарте. Попробуйте использовать альтернативный декодер для данного потока");
        }
        return resultDecoderInit;
    }

    protected override bool DecodeCore(IReferencedBytes buffer, ref VideoRequiredTypes flags,
        ref DecodedFrame plane, ref BlockCounts blocks, FrameSize outputSize)
    {
        var result = false;
        try
        {
            // Strips IsZeroFrame from flags before the codec sees them; CopyFrame sets it again
            // only after blocks are produced.
            var isNeedGetZeroFrame = TryConsumeFlag(ref flags);

            IDirectViewDecoderService directViewDecoder = null;
            var tbefore = DateTime.UtcNow;
            result = Codec.DecodeBuffer(true, buffer, ref flags, ref plane.FrameData, ref blocks.BlockData);
            _dateTimeFlowStatistics.Add(tbefore);
            var dur = (DateTime.UtcNow - tbefore).TotalMilliseconds;
            _doubleFlowStatistics.Add(dur);
            // Average and maximum are refreshed only while the statistics count as actual within
            // 5000 ms; otherwise the previous values are kept.
            if (_doubleFlowStatistics.IsStatisticsActual(5000))
            {
                _msPerFrame = _doubleFlowStatistics.Avg;
                _maxDecodeMs = _doubleFlowStatistics.Max;
            }
            if (IntervalGate.IsElapsed(ref _lastAvgLogTickCount, TimerLogPeriod))
            {
                var decContInfo = new FrameSize(Codec.FrameWidth,
                    Codec.FrameHeight);
                // Falls back to 25 fps until the start-time statistics are actual.
                double fps = 25;
                if (_dateTimeFlowStatistics.IsStatisticsActual(5000))
                {
                    fps = _dateTimeFlowStatistics.Fps;
                }
                // Worked example: 1920 × 1080 at 25 fps gives 51,840,000, which the division below
                // turns into 51.84 megapixels per second.
                var kPixelsActive = Codec.FrameWidth * Codec.FrameHeight * fps;
                var megapixelsPerSec = kPixelsActive > 0 ? (kPixelsActive) / 1000000 : 0;
                _directXVideoDecoderController.DxvaStatistics(_decodingContext, _msPerFrame, decContInfo,
                    megapixelsPerSec);
            }
            // Codec is published only while hardware decoding is used; otherwise null is
            // published, and GetExtension then returns null for the service.
            if (Codec.IsHwUsed)
            {
                directViewDecoder = Codec;
            }
            if (result)
            {
                plane.FrameSize = new FrameSize(Codec.FrameWidth, Codec.FrameHeight);
                plane.PreviewSize = new FrameSize(Codec.FrameWidth,
                    Codec.FrameHeight);
                plane.PixelFormat = PixelFormat;
                // For a zero-frame request, the decoded plane is also converted into block layout,
                // and the block counts come from the codec.
                if (isNeedGetZeroFrame)
                {
                    CopyFrame(ref flags, ref plane.FrameData, ref blocks.BlockData);
                    blocks.CountX = Codec.Blcountx;
                    blocks.CountY = Codec.Blcounty;
                }
            }
            lock (_sync)
            {
                _directViewDecoderService = directViewDecoder;
            }
        }
        catch (Exception e)
        {
            // Errors are logged and not rethrown; the caller gets whatever result was assigned
            // before the exception.
            DecoderLog.LogWarning(e,
                "Декодирование H264 на видекокарте. Неудалось продекодироватькадр.Попробуйте использовать альтернативный декодер для данного потока");
        }
        return result;
    }


    protected override void ReleaseResources()
    {
        _directViewWindow?.Dispose();
    }

    /// <summary>
    /// Returns the published hardware service for IDirectViewDecoderService, this instance for any
    /// interface its runtime type implements, and null for anything else.
    /// </summary>
    public override IDecoderExtension GetExtension(Type type)
    {
        IDecoderExtension result = null;
        if (type == typeof(IDirectViewDecoderService))
        {
            lock (_sync) { result = _directViewDecoderService; }
        }
        else if (GetType().GetInterfaces().Contains(type))
        {
            lock (_sync) { result = this; }
        }
        return result;
    }
    #region private methods

    private bool CheckImageSizeAndProfileLvl(int imageWidth, int imageHeight)
    {
        // Accepts only positive sizes that do not exceed the provider's maximum width and height.
        // For example, with a maximum of 1920 × 1088, 1920 × 1080 passes and 3840 × 2160 fails.
        return imageWidth > 0 && imageHeight > 0
               && imageWidth <= _dxvaInfoProvider.GetMaxSize().Width
               && !(imageHeight > _dxvaInfoProvider.GetMaxSize().Height);
    }
    #endregion
}
