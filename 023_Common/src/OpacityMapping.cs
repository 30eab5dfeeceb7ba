/*
 * Converts an opacity setting to a number: Low gives 0.8, High gives 0.2, and Medium or any other
 * value gives 0.4.
 */
using HeatMaps.Common;

public static class OpacityMapping
{
    public static double GetOpacity(OpacityTypes input)
    {
        switch (input)
        {
            case OpacityTypes.Low:
                return 0.8;
            case OpacityTypes.Medium:
                return 0.4;
            case OpacityTypes.High:
                return 0.2;
            default:
                return 0.4;
        }
    }
}
