/// <summary>
/// Holds one RGB colour as bytes together with three integer values.
/// </summary>
public class ColorSample
{
	public byte Red;

	public byte Green;

	public byte Blue;

	public int FirstValue;

	public int SecondValue;

	public int ThirdValue;
}
