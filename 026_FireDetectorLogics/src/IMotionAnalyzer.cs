/*
 * Contracts for motion analysis over image buffers: an analyzer builds PixelSample values from
 * images, masks, backgrounds, motion maps and frame pairs, combines them, and finally reduces a
 * sample to a bounding rectangle or a foreground verdict, while a region extractor and a sample
 * mapper turn samples or images into rectangles or samples.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Gardalor.Analysis;

interface IRegionExtractor
{
    List<Int32Rect> GetRegions(PixelSample sample);
}

public interface IMotionAnalyzer
{
    bool HasActivity(Int32 startX, Int32 width);

    PixelSample BuildHistogram(ImageBuffer image);

    PixelSample ApplyMask(ImageBuffer image, PixelSample mask);

    PixelSample SubtractBackground(ImageBuffer image, PixelSample background);

    PixelSample ToSample(MotionMap motionMap);

    PixelSample DiffFrames(Gardalor.ImageData frame, PixelSample frameSample, Gardalor.ImageData otherFrame,
        PixelSample otherSample);

    /// <summary>
    /// Takes the image plus five samples, the same parameter list as IMotionMapper.Map.
    /// </summary>
    PixelSample ApplyKernel(ImageBuffer image, PixelSample first, PixelSample second,
        PixelSample third, PixelSample fourth, PixelSample fifth);

    Int32Rect GetBoundingRect(PixelSample sample);

    bool IsForeground(PixelSample sample);

} // end interface IMotionAnalyzer.

interface ISampleMapper
{
    PixelSample Map(ImageBuffer image);
}
