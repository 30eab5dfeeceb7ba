/// <summary>
/// Checks whether a detection's height agrees with the height a perspective model predicts at the
/// detection's bottom edge. Without a model, every height passes.
/// </summary>
public static class GeometryChecks
{
    public static bool IsHeightConsistent(
        int y, int height, double scale, int x, PerspectiveModel context, double realHeight)
    {
        bool isConsistent = false;
        if (null == context)
        {
            return true;
        }

        double expected = GetExpectedHeight(y, height, x, context, realHeight);
        double actual = height * scale;
        // Passes only when expected/actual lies strictly between 0.85 and 1.1. For example,
        // expected 100 with height 40 at scale 2.5 gives a ratio of 1.
        if (expected / actual < 1.1 && expected / actual > 0.85)
        {
            isConsistent = true;
        }

        return isConsistent;
    }

    public static double GetExpectedHeight(
        int y, int height, int x, PerspectiveModel context, double realHeight)
    {
        if (null == context)
        {
            return 0d;
        }

        double baseScale = ClassTable.GetScale(0);
        return context.ComputeLinearResponse(x, y + height, 0d) * realHeight / baseScale;
    }
}
