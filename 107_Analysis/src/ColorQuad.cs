/// <summary>
/// A colour's three channels with a value to order it by.
/// </summary>
public struct ColorQuad<TR, TG, TB, TValue>
{
	public TR R;
	public TG G;
	public TB B;
	public TValue Value;

	public ColorQuad(TR r, TG g, TB b, TValue value)
	{
		R = r;
		G = g;
		B = b;
		Value = value;
	}
}
