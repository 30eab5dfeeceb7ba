/*
 * Samples optical flow along a line in a frame and returns one value per sample point.
 * ComputeLineFlow rebuilds the flow calculator's options only when the parameters or sensitivity
 * change. Unless full-frame processing is set, it crops a strip rotated to the line. It then feeds
 * the frame to the calculator, which keeps state between calls; only when that reports Ready does
 * the line processor run, otherwise the result stays all zeros.
 */
using System;
using System.Windows;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Analysis.Bricks;

internal class OpticalFlowAnalyzer
{
    #region Private Fields

    private readonly ImageDimensions _imageDimensions;

    /// <summary>
    /// Parameters last applied. This is null until the first call, and IsEquivalentTo returns false
    /// for null, so the first call configures the calculator.
    /// </summary>
    private OpticalFlowProcessParams _opticalConfiguration;

    /// <summary>
    /// Kept apart because _opticalConfiguration holds the caller's instance itself, which compares
    /// equivalent to itself; this value gives a second test through object.Equals.
    /// </summary>
    private object _appliedSensitivity;

    private readonly CVRectExtractor _CVRectExtractorInstance;

    private OpticalFlowOptions _opticalSettings;

    private CVDenseOpticalFlowCalculator _CVFlowCalculatorInstance;

    private CVOpticalFlowLineProcessor _CVFlowLineProcessor;

    /// <summary>
    /// Created on the first call from that frame's stride × height byte count, then reused by later
    /// calls.
    /// </summary>
    private IBytesMemoryManager _memoryManager;

    #endregion

    #region Constructor

    /// <summary>
    /// The rect extractor and line processor are configured once here; the flow calculator waits
    /// for the first parameters.
    /// </summary>
    public OpticalFlowAnalyzer(ImageDimensions imageDimensions)
    {
        _imageDimensions = imageDimensions;
        RectExtractorOptions cvRectParams = new RectExtractorOptions()
        {
            LinedRectHitTestMode = 0,
        };
        _CVRectExtractorInstance = new CVRectExtractor();
        ((Initializable<RectExtractorOptions>)_CVRectExtractorInstance).Initialize(cvRectParams);

        _CVFlowLineProcessor = new CVOpticalFlowLineProcessor();
        ((Initializable<LineProcessorOptions>)_CVFlowLineProcessor).Initialize(default(LineProcessorOptions));
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Options come only from the sensitivity; the calculator is created on first use and
    /// re-initialized with those options on every call.
    /// </summary>
    void _updateSettings(OpticalFlowProcessParams opticalParameters)
    {
        _opticalSettings = FlowConstants.AssignOpticalFlowOptions(opticalParameters.Sensitivity);
        if (_CVFlowCalculatorInstance == null)
            _CVFlowCalculatorInstance = new CVDenseOpticalFlowCalculator();
        ((Initializable<OpticalFlowOptions>)_CVFlowCalculatorInstance).Initialize(_opticalSettings);
    }

    #endregion

    #region public methods

    /// <summary>
    /// Result length is VectorCount, 33 to 100. Entries stay zero when the calculator is not Ready
    /// and beyond the line processor's FlowVectorSize.
    /// </summary>
    public double[] ComputeLineFlow(OpticalFlowProcessParams opticalParameters, ImageData img)
    {
        double[] flowVector = new double[opticalParameters.VectorCount];

        if (!opticalParameters.IsEquivalentTo(_opticalConfiguration) || !Equals(opticalParameters.Sensitivity, _appliedSensitivity))
        {
            _updateSettings(opticalParameters);
            _opticalConfiguration = opticalParameters;
            _appliedSensitivity = opticalParameters.Sensitivity;
        }

        var arraySize = img.Stride * img.Height;
        if (_memoryManager == null)
            _memoryManager = BytesMemoryManagerFactory.Create((long)(arraySize * 3), arraySize);
        // The usings are disposed in reverse order, and inputImg wraps the raw pointer from
        // unsafeBytes, so nothing built from it may be used after this block.
        using (var referencedBytesImageData = _memoryManager.CreateReferencedBytesFrom(img.Data))
        using (IFrameBuffer imageData = new Gardalor.FrameBuffer(img.Timestamp, new System.Drawing.Size(img.Width, img.Height), img.Stride, img.BitsPerPixel, referencedBytesImageData))
        using (var unsafeBytes = imageData.TryGetUnsafeBytes())
        {
            SafeImage inputImg = new SafeImage(unsafeBytes.Ptr, img.Width, img.Height, img.Stride, (ulong)img.Timestamp.Ticks);

            var points1 = new WinPoint() { X = (float)opticalParameters.StartPoint.X, Y = (float)opticalParameters.StartPoint.Y };
            var points2 = new WinPoint() { X = (float)opticalParameters.EndPoint.X, Y = (float)opticalParameters.EndPoint.Y };

            SafeRectExtractorResult rectRes = null;

            // Cropping also rewrites points1 and points2 by reference to the crop's horizontal
            // midline, so the line processor gets coordinates for the cropped frame.
            if (!opticalParameters.FullFrameProcessing)
            {
                SafeRectExtractorData data = CreateRectExtractorData(inputImg, opticalParameters, ref points1, ref points2);

                rectRes = (SafeRectExtractorResult)((Processor<RectExtractorOptions, RectExtractorInput, RectExtractorOutput>)_CVRectExtractorInstance).Process(data);
                // The cropped frame belongs to rectRes, so rectRes is disposed only after flow and
                // line processing have used it.
                inputImg = rectRes.Frame;
            }

            // Every frame is fed to the calculator; its result is read only when GetState reports
            // Ready.
            var flowData = new SafeOFCData(inputImg);
            ((Updatable<OpticalFlowOptions, OpticalFlowInput, OpticalFlowOutput>)_CVFlowCalculatorInstance).Update(flowData);
            if (((Updatable<OpticalFlowOptions, OpticalFlowInput, OpticalFlowOutput>)_CVFlowCalculatorInstance).GetState() == Analysis.Bricks.UpdateState.Ready)
            {
                SafeOFCResult ofcres = (SafeOFCResult)((Updatable<OpticalFlowOptions, OpticalFlowInput, OpticalFlowOutput>)_CVFlowCalculatorInstance).GetResult();
                SafeOFLineData lineData = new SafeOFLineData(ofcres, points1, points2, opticalParameters.VectorCount);

                SafeOFLineResult lineRes = (SafeOFLineResult)((Processor<LineProcessorOptions, LineProcessorInput, LineProcessorOutput>)_CVFlowLineProcessor).Process(lineData);

                for (int i = 0; i < lineRes.FlowVectorSize; i++)
                {
                    // Values of magnitude under 0.5 are zeroed: 0.49 and -0.3 become 0, while -0.5
                    // and 0.7 are kept.
                    flowVector[i] = lineRes[i];
                    //ignore small vectors
                    if (Math.Abs(flowVector[i]) < 0.5)
                        flowVector[i] = 0d;
                }
                ((Processor<LineProcessorOptions, LineProcessorInput, LineProcessorOutput>)_CVFlowLineProcessor).DisposeResult(lineRes);
            }

            // This is the same test as before cropping, so rectRes is non-null whenever it is
            // disposed here.
            if (!opticalParameters.FullFrameProcessing)
                ((Processor<RectExtractorOptions, RectExtractorInput, RectExtractorOutput>)_CVRectExtractorInstance).DisposeResult(rectRes);
        }

        return flowVector;
    }

    /// <summary>
    /// Builds extractor input for a strip centred on the line and rotated by its angle, with its
    /// length along the line. Its width is twice the human size measured across the line. As a side
    /// effect, the caller's points become (0, 0.5) and (1, 0.5).
    /// </summary>
    SafeRectExtractorData CreateRectExtractorData(SafeImage inputImg, OpticalFlowProcessParams opticalParameters, ref WinPoint startPoint, ref WinPoint endPoint)
    {
        var startPointShort = CoordinateConverter.NormalizeToShort(startPoint, inputImg.Width, inputImg.Height);
        var endPointShort = CoordinateConverter.NormalizeToShort(endPoint, inputImg.Width, inputImg.Height);

        startPoint.X = 0.0f;
        startPoint.Y = 0.5f;

        endPoint.X = 1.0f;
        endPoint.Y = 0.5f;

        // A start of (0,0) and an end of (100,100) give π/4 radians, which ToDegrees turns into
        // 45.
        var angle = Math.Atan2(endPointShort.Y - startPointShort.Y, endPointShort.X - startPointShort.X);

        var deltaAngle = GeometryHelpers.ToDegrees(angle);

        // This is the human size's extent across the line, scaled by frame width and height. At
        // angle 0 it is HumanSize.Height × height, e.g. 0.1 × 480 = 48, so the crop is 96 high.
        var deltaLength = Math.Abs(Math.Sin(angle) * opticalParameters.HumanSize.Width * inputImg.Width) + Math.Abs(Math.Cos(angle) * opticalParameters.HumanSize.Height * inputImg.Height);

        var distance = GeometryHelpers.Calc(startPointShort, endPointShort);


        // Both sizes are floored and cast to short.
        var cropData = new LineData()
        {
            X = (short)Math.Floor(distance),
            Y = (short)Math.Floor(deltaLength * 2),
        };

        // Halves are truncated toward zero.
        var center = GeometryHelpers.MidpointShort(startPointShort, endPointShort);

        var rectData = new SafeRectExtractorData(inputImg, center, cropData, deltaAngle);

        return rectData;
    }

    #endregion
}
