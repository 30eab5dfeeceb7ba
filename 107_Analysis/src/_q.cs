/*
 * Declares contracts for an indexed list of LayerStack items, a colour matcher and an image
 * encoder, plus a histogram struct that holds Means and Variances arrays with a width and a
 * height.
 */
using System.Drawing;
public interface IObjectList
{
	void ShiftRange(int start, int count);
	void InsertAt(LayerStack item, int index);
	void Insert(LayerStack item);
	void Remove(LayerStack item);
	void MergeAt(LayerStack target, LayerStack source, int index);
	void Merge(LayerStack target, LayerStack source);
	LayerStack GetCurrent();
	int GetCount();
	LayerStack GetAt(int index);
	void Store(LayerStack item);
	bool Contains(LayerStack item);
	/// <summary>
	/// Unlike Contains, this check is limited to the given rectangle.
	/// </summary>
	bool ContainsIn(LayerStack item, Rectangle area);
}
public struct ColorHistogram
{
	public double[] Means;
	public double[] Variances;
	public int Width;
	public int Height;
}
public interface IColorMatcher
{
	void SetColor(byte red, byte green, byte blue);
	bool IsColorMatch(byte red, byte green, byte blue);
}
public interface IImageEncoder
{
	/// <summary>
	/// Encodes only the given area of the image and the contour points, and returns the encoded
	/// bytes.
	/// </summary>
	byte[] Encode(Gardalor.ImageData image, Rectangle area, System.Drawing.Point[] contour);
}
