/*
 * Estimates directional flow along a configured line. Each frame is shrunk to 160x120, optical
 * flow is sampled along the line, pushed into a rolling history and passed to a tracker, whose
 * result is returned. Settings are turned into line parameters. A change to the line or to the
 * output scale marks the history and tracker to be rebuilt on the next Analyze call.
 */
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;

internal class DirectionalFlowAnalyst : IMotionAnalyzer
{
    private readonly ImageDimensions _imageSize;
    private FlowTracker _flowTracker;
    private readonly OpticalFlowAnalyzer _flowAnalyzer;
    private FlowHistory _flowHistory;
    private double _outSizeScale;
    private OpticalFlowProcessParams _line;
    /// <summary>
    /// Raised by the Line setter or by an output scale change in SetSettings, and cleared in
    /// Analyze once the history and tracker are rebuilt.
    /// </summary>
    private bool _lineChanged;

    public DirectionalFlowAnalyst(ChannelSettings settings)
    {
        _imageSize = new ImageDimensions(160, 120);
        _flowAnalyzer = new OpticalFlowAnalyzer(_imageSize);
        SetSettings(settings);
    }
    /// <summary>
    /// A non-null value that is not equivalent to the current line raises _lineChanged. Null is
    /// stored without raising it.
    /// </summary>
    private OpticalFlowProcessParams Line
    {
        get { return _line; }
        set
        {
            if (value != null && !value.IsEquivalentTo(_line))
                _lineChanged = true;

            _line = value;
        }
    }
    public OpticalFlowResult Analyze(ImageData image, MotionMap motionMap)
    {
        // -- compress image
        ImageData resized = ImageProcessing.Resize(image, _imageSize.Width, _imageSize.Height);

        // -- optical flow
        double[] flow = _flowAnalyzer.ComputeLineFlow(_line, resized);

        // -- Recreate algorithm for detecting vector of people movement on settings change
        if (_lineChanged)
        {
            // The rebuild runs after the flow is computed with the current line, so the new
            // history and tracker take that line's vector count. The old history is discarded, and
            // the returned frame count restarts at 1.
            _flowHistory = new FlowHistory(_line.VectorCount);
            _flowTracker = new FlowTracker(_imageSize, _line.VectorCount, _outSizeScale, _flowHistory);
            _lineChanged = false;
        }

        // -- save optical flow
        int frameCount = _flowHistory.AddFrame(flow, image.Timestamp, resized);

        // -- create borders
        _flowTracker.SetFrameSize(resized.Width, resized.Height);


        // -- and get result
        var result = _flowTracker.Update(_line, frameCount);

        return result;
    }
    public void SetSettings(ChannelSettings channelSettings)
    {
        var alertSettings = channelSettings?.Alerts[0];
        OpticalFlowSensitivity sensitivity = alertSettings.OFSensitivity;
        var firstDirectionEnter = alertSettings.IsFirstDirectionEnter_PeopleCounting;
        var objWidth = alertSettings.ObjWidth_PC;
        var objHeight = alertSettings.ObjHeight_PC;
        // A scale change alone forces a rebuild, because the scale reaches the tracker only when
        // it is constructed in Analyze.
        if (_outSizeScale != alertSettings.OutSizeScale)
            _lineChanged = true;
        _outSizeScale = alertSettings.OutSizeScale;
        var objSize = new Size { Height = objHeight, Width = objWidth };
        var firstPoint = alertSettings.Points[0];
        var secondPoint = alertSettings.Points[1];
        var fullFrame = alertSettings.FullFrameOpticalFlow;
        Line = new OpticalFlowProcessParams(firstPoint, secondPoint, objSize, firstDirectionEnter, fullFrame, sensitivity);
    }
}
