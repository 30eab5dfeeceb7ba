/// <summary>
/// Multiplies fire, boms, colorsFire and edges entry by entry into a matrix sized like fire. When
/// boms is null, no entry is written.
/// </summary>
public class ChannelProduct : IImageProcessor
{
    public DoubleMatrix ProcessFrame(PixelBufferDescriptor frame, DoubleMatrix fire, DoubleMatrix colorsFire, DoubleMatrix edges, DoubleMatrix motion, DoubleMatrix boms)
    {
        DoubleMatrix result = new DoubleMatrix(fire.Width, fire.Height);
        for (int i = 0; i < fire.Height * fire.Width; i++)
        {
            if (boms != null)
            {
                result.Data[i] = fire.Data[i] * boms.Data[i] * colorsFire.Data[i] * edges.Data[i];
            }
        }
        return result;
    }
}
