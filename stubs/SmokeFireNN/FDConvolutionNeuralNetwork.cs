// Stands in for the neural fire detector of the separately installed neural module (the fire logic "by neural network"
// of the smoke and fire detector's settings): the module is not installed here, so the detector cannot start.
using System.Windows;
using Gardalor;
using Gardalor.Analysis;

public class FDConvolutionNeuralNetwork : IMotionAnalysis
{
    /// <summary>The neural module is not installed: the detector does not start (the analyst then stops).</summary>
    public bool IsValidPoint(int x, int y)
    {
        return false;
    }

    public DoubleMatrix ComputeMotion(PixelBufferDescriptor frame) { return null; }

    public DoubleMatrix ApplyMask(PixelBufferDescriptor frame, DoubleMatrix mask) { return null; }

    public DoubleMatrix Subtract(PixelBufferDescriptor frame, DoubleMatrix matrix) { return null; }

    public DoubleMatrix BuildMaskFromMotion(MotionMap motionMap) { return null; }

    public DoubleMatrix Blend(ImageData firstImage, DoubleMatrix firstWeights, ImageData secondImage, DoubleMatrix secondWeights) { return null; }

    public DoubleMatrix ProcessPixels(PixelBufferDescriptor frame, DoubleMatrix matrix1, DoubleMatrix matrix2, DoubleMatrix matrix3, DoubleMatrix matrix4, DoubleMatrix matrix5) { return null; }

    public Int32Rect GetBoundingRect(DoubleMatrix matrix) { return new Int32Rect(); }

    public bool HasMotion(DoubleMatrix matrix) { return false; }
}
