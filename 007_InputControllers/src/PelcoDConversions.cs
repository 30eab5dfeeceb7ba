/*
 * Turns a speed byte and direction flags into a signed axis value in [-1, 1].
 */
using InputControllers.Microdigital.PelcoD;

internal static class PelcoDConversions
{
    public static double NormalizeAxis(byte speed)
    {
        // For example, 63 gives 1.0, and anything above 63 clamps to 1.
        var axis = (double)speed / 63;
        if (axis > 1)
            axis = 1;

        return axis;
    }

    public static double ComputeAxisValue(CommandByte2Functions commandByte2, CommandByte2Functions value1, CommandByte2Functions value2, byte speed)
    {
        if ((commandByte2 & (value2 | value1)) == 0)
            return 0;

        var axis = NormalizeAxis(speed);

        // value1 negates the axis, so it wins when both flags are set.
        if (commandByte2.HasFlag(value1))
            axis *= -1;

        return axis;
    }
}
