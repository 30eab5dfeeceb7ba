/// <summary>
/// Turns a weighted sum into a binary mask. At each index where laplacianR is non-null and above
/// 0.01, FirstWeight*preFilteredMotion + SecondWeight*redEdges + ThirdWeight*greenEdges above the
/// threshold writes 1, otherwise 0. Other indices stay unwritten. With equal weights of 1/3, the
/// values 0.9, 0.6 and 0.3 sum to 0.6.
/// </summary>
public class MultiplyEdgesReaction : IImageProcessor
{
    private readonly double _threshold;

    public double FirstWeight = 1.0 / 3;
    public double ThirdWeight = 1.0 / 3;
    public double SecondWeight = 1.0 / 3;

    public MultiplyEdgesReaction(double threshold)
    {
        _threshold = threshold;
    }

    public DoubleMatrix ProcessFrame(PixelBufferDescriptor frame, DoubleMatrix preFilteredMotion,
        DoubleMatrix redEdges, DoubleMatrix greenEdges, DoubleMatrix blueEdges, DoubleMatrix laplacianR)
    {
        DoubleMatrix edges = new DoubleMatrix(preFilteredMotion.Width, preFilteredMotion.Height);

        for (int i = 0; i < preFilteredMotion.Height * preFilteredMotion.Width; i++)
        {
            if (laplacianR != null && laplacianR.Data[i] > 0.01)
            {
                double sum = FirstWeight * preFilteredMotion.Data[i] + SecondWeight * redEdges.Data[i] + ThirdWeight * greenEdges.Data[i];
                edges.Data[i] = sum > _threshold ? 1 : 0;
            }
        }

        return edges;
    }
}
