/// <summary>
/// Per-bin means and variances; BinCount and Dimensions describe the array layout.
/// </summary>
public struct ColorHistogram
{
	public double[] Means;

	public double[] Variances;

	public int BinCount;

	public int Dimensions;
}
