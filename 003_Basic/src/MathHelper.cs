/// <summary>
/// Clamps an integer to the inclusive range from min to max.
/// </summary>
public static class MathHelper
{
	public static int Clamp(int value, int min, int max)
	{
		if (value < min)
		{
			return min;
		}

		if (value > max)
		{
			return max;
		}

		return value;
	}
}
