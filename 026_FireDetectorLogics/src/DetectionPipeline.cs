/*
 * Adapts a set of fire-detection components to the motion-analysis interface it implements.
 * Thresholds are stored at construction, and IsValidPoint builds every component for one frame
 * size, so it must run before any other method. Most stages forward the frame to a single
 * component: ComputeMotion goes to the color extractor, ApplyMask to the temporal converter,
 * Subtract to the spatial converter, ProcessPixels to the pixel processor and GetBoundingRect to
 * the region locator. BuildMaskFromMotion rescales an external motion map to the stored frame
 * size. GetBoundingRect keeps the regions it finds, and HasMotion reads them, so HasMotion
 * reflects the most recent GetBoundingRect call.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

public class DetectionPipeline : IMotionAnalysis
{

    /// <summary>
    /// The thresholds are fixed at construction but reach the components only when IsValidPoint
    /// creates them.
    /// </summary>
    private readonly double _fireThreshold;

    private readonly double _colorThreshold;

    private readonly double _temporalThreshold;

    private readonly double _spatialThreshold;

    private readonly double _regionThreshold;

    /// <summary>
    /// The components stay null until IsValidPoint runs, so calling a stage before it fails on a
    /// null reference.
    /// </summary>
    private ColorFeatureExtractor _colorExtractor;

    private IFireFrameConverter _temporalConverter;

    private IFireFrameConverter _spatialConverter;

    private IImageProcessor _pixelProcessor;

    private IRegionLocator _regionLocator;

    /// <summary>
    /// This holds the last list returned by FindRegions, including null; HasMotion reads it.
    /// </summary>
    List<Int32Rect> _regions;

    private int _width;

    private int _height;

    public DetectionPipeline(
        double fireThreshold,
        double colorThreshold,
        double temporalThreshold,
        double spatialThreshold,
        double regionThreshold
        )
    {
        _fireThreshold = fireThreshold;
        _colorThreshold = colorThreshold;
        _temporalThreshold = temporalThreshold;
        _spatialThreshold = spatialThreshold;
        _regionThreshold = regionThreshold;
    }

    public bool IsValidPoint(
        int width,
        int height
        )
    {

        _width = width;

        _height = height;

        // Each call replaces every component, so calling IsValidPoint again resets any per-frame
        // state those components hold.
        _colorExtractor = new LabHistogramExtractor(_colorThreshold);

        _temporalConverter = new SignChangeAnalyzer(
            width,height,
            _temporalThreshold
            );

        _spatialConverter = new ExponentialWeightMap(
            _spatialThreshold
            );

        _pixelProcessor = new MultiplyEdgesReaction(
            _fireThreshold
            );

        _regionLocator = new SmokeRegionDetector(
           _regionThreshold
            );

        _regions = new List<Int32Rect>();

        // The size and components are set up whatever happens; only the color extractor's
        // availability decides the result.
        return _colorExtractor.IsAvailable();

    }

    public DoubleMatrix
        ComputeMotion(
        PixelBufferDescriptor frame
        )
    {
        return _colorExtractor.ConvertFrame(frame);
    }

    public DoubleMatrix
        ApplyMask(
        PixelBufferDescriptor frame,
        DoubleMatrix mask
        )
    {
        return _temporalConverter.ConvertFrame(frame);
    }

    public DoubleMatrix
        Subtract(
        PixelBufferDescriptor frame,
        DoubleMatrix mask
        )
    {
        return _spatialConverter.ConvertFrame(frame);
    }

    /// <summary>
    /// Convert to float motion map from long one
    /// </summary>
    /// <param name="motionMap">Long motion map</param>
    /// <returns>New float motion map</returns>
    public DoubleMatrix
        BuildMaskFromMotion(
        Gardalor.Analysis.MotionMap motionMap
        )
    {
        if (motionMap == null)
            return null;

        // Nearest-neighbour scaling: with a 160-wide map and a 640-wide frame, w_ratio is 0.25, so
        // frame column 9 reads map column (int)2.25, which is 2.
        double w_ratio = (double)motionMap.Width / _width;
        double h_ratio = (double)motionMap.Height / _height;

        var m = new DoubleMatrix(
            _width,
            _height
            );

        for (var r = 0; r < _height; r++)
        {
            for (var c = 0; c < _width; c++)
            {

                // The motion map is indexed [row, column], while the output is stored row-major at
                // c + r * _width; cells without motion keep the matrix's initial value.
                if (motionMap.motionObjectMap[(int)(r * h_ratio), (int)(c * w_ratio)] > 0)
                {
                    m.Data[c + r * _width] = 1.0d;
                }
            }

        }

        return m;

    }

    public DoubleMatrix
       Blend(
   ImageData firstImage,
       DoubleMatrix firstMask,
       ImageData secondImage,
       DoubleMatrix secondMask
        )
    {
        return secondMask;
    }

    public DoubleMatrix
       ProcessPixels(
       PixelBufferDescriptor frame,
       DoubleMatrix colorMap,
       DoubleMatrix temporalMap,
       DoubleMatrix spatialMap,
       DoubleMatrix combinedMap,
       DoubleMatrix motionMap
        )
    {
        return _pixelProcessor.ProcessFrame(
            frame,
            colorMap, temporalMap, spatialMap, combinedMap, motionMap
            );
    }

    /// <summary>
    /// Box a mask to rects
    /// </summary>
    public Int32Rect
        GetBoundingRect(
        DoubleMatrix mask
        )
    {
        // it returns a list of rects to make drawing easy
        // we need only one now

        var r_l = _regionLocator.FindRegions(mask);

        // The result is stored before the null check, so a null or empty result also makes
        // HasMotion return false.
        _regions = r_l;

        if (r_l == null || r_l.Count <= 0)
        {
            // An all-zero rectangle marks "no region", and HasMotion tests for exactly this value.
            return new Int32Rect();
        }

        return r_l[0];
    }

    /// <summary>
    /// The mask argument is not read; the answer comes from the regions stored by the last
    /// GetBoundingRect call.
    /// </summary>
    public bool HasMotion(DoubleMatrix mask)
    {
        if (_regions != null && _regions.Count > 0)
        {
            // A first region with every field zero counts as no motion, even if the list is not
            // empty.
            if (_regions[0].X == 0 &&
                _regions[0].Y == 0 &&
                _regions[0].Width == 0 &&
                _regions[0].Height == 0)
            {
                return false;
            }

            return true;
        }

        return false;
    }
}
