/// <summary>
/// Per-bin means and variances; BinCount and Dimensions describe the array layout.
/// </summary>
public struct ColorHistogram
{
	public double[] Means;

	public double[] Variances;

	public int BinCount;

	public int Dimensions;

	/// <summary>Sample counts of the two bands a part sampling fills: Height in Means, Width in Variances.</summary>
	public int Width;

	public int Height;
}
