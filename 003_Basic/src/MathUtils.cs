/// <summary>
/// Clamps value into the inclusive range lowValue to upValue, testing the lower bound first.
/// </summary>
public static class MathUtils
{
    public static int Clamp(int value, int lowValue, int upValue)
    {
        if (value < lowValue)
        {
            return lowValue;
        }

        if (value > upValue)
        {
            return upValue;
        }

        return value;
    }
}
