/// <summary>
/// One level of the wavelet split of a frame's brightness (LinearFiltering): Source is the brightness, AltSource the
/// brightness smoothed along the rows and halved in width; the detail and approximations are half the frame each way.
/// </summary>
public class WaveletTransform : LinearFiltering
{
    public unsafe WaveletTransform(PixelBufferDescriptor frame)
    {
        Source = new DoubleMatrix(frame.Width, frame.Height);
        for (int row = 0; row < frame.Height; row++)
        {
            for (int col = 0; col < frame.Width; col++)
            {
                var p = frame.Data + row * frame.Stride + col * 3;
                Source.Data[col + row * frame.Width] = 0.114 * p[0] + 0.587 * p[1] + 0.299 * p[2];
            }
        }
        Width = (frame.Width - 1) / 2;
        Height = (frame.Height - 1) / 2;
        AltSource = new DoubleMatrix(Width, frame.Height);
        for (int row = 0; row < frame.Height; row++)
        {
            for (int j = 0; j < Width; j++)
            {
                int k = row * Source.Width + 2 * j;
                AltSource.Data[row * Width + j] = Source.Data[k] * WaveletFilters.SmoothingKernel[0]
                    + Source.Data[k + 1] * WaveletFilters.SmoothingKernel[1] + Source.Data[k + 2] * WaveletFilters.SmoothingKernel[2];
            }
        }
    }
}
