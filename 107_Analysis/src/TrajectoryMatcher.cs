/*
 * Decides whether a new history frame continues the track formed by earlier frames.
 * MatchesTrajectory extrapolates the box edges to the new frame's time with InterpolateRectangle,
 * then builds a band around each predicted edge that widens with the time gap, rejecting boxes
 * outside a coarse band. It then averages the pattern distances from ComputeSimilarity over the
 * past frames and maps them to a similarity between 0 and 1. A near-certain match is accepted at
 * once; otherwise the box must also fall within a finer band and keep a similar size. pastFrames
 * must be non-empty, and its last entry is taken as the previous frame.
 */
using Gardalor.Archiving.InteractiveSearch;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

public static class TrajectoryMatcher
{
    /// <summary>
    /// InterpolateRectangle fits at most this many of the latest frames.
    /// </summary>
    private const int PredictionFrameCount = 3;
    private const float CoarseEpsHorizontal = 0.25f;
    private const float CoarseEpsVertical = 0.14f;
    private const float FineEpsHorizontal = 0.125f;
    private const float FineEpsVertical = 0.07f;
    /// <summary>
    /// Allowed edge drift per millisecond of gap, scaled by predictedWeight below.
    /// </summary>
    private const float HorizontalDriftPerMs = 0.00125f;
    private const float VerticalDriftPerMs = 0.0006f;

    /// <summary>
    /// similarity stays 0 when the gap exceeds 10 s and is otherwise set to the logistic value once
    /// the coarse band passes; returns true only through the 0.99 shortcut or by passing both the
    /// fine band and the size check.
    /// </summary>
    public static bool MatchesTrajectory(HistoryFrame currentFrame, List<HistoryFrame> pastFrames, bool strongSearch, out double similarity)
    {
        HistoryFrame previousFrame = pastFrames.Last();
        similarity = 0;

        RectangleF rect0 = previousFrame.Rect;
        RectangleF rect1 = currentFrame.Rect;

        RectangleF predictedRect;
        float predictedTimeSpan;
        InterpolateRectangle(pastFrames, currentFrame.Time, out predictedRect, out predictedTimeSpan);
        float timeSpan = (float)(currentFrame.Time - previousFrame.Time).TotalMilliseconds;
        // The gap's share of gap plus fitted span: a 400 ms gap after frames spanning 800 ms gives
        // 1/3.
        float predictedWeight = timeSpan / (timeSpan + predictedTimeSpan);

        if (timeSpan > 10000)
        {
            return false;
        }

        // In that example dx is 0.5, so each left or right edge may move 0.5 / 3 ≈ 0.167 either
        // way.
        float dx = HorizontalDriftPerMs * timeSpan;
        float dy = VerticalDriftPerMs * timeSpan;

        float pL = predictedRect.Left + dx * predictedWeight;
        float pR = predictedRect.Right + dx * predictedWeight;
        float pT = predictedRect.Top + dy * predictedWeight;
        float pB = predictedRect.Bottom + dy * predictedWeight;
        float mL = predictedRect.Left - dx * predictedWeight;
        float mR = predictedRect.Right - dx * predictedWeight;
        float mT = predictedRect.Top - dy * predictedWeight;
        float mB = predictedRect.Bottom - dy * predictedWeight;

        // The rectangle named Plus holds the lower bounds (edges minus drift) and the one named
        // Minus holds the upper bounds, matching CheckRectAdded, which reads its first argument as
        // the minimum. In the example the band is 0.333 wide, and the coarse eps adds 0.083 on
        // each side, giving about ±0.25.
        RectangleF predictedRectPlus = new RectangleF(mL, mT, mR - mL, mB - mT);
        RectangleF predictedRectMinus = new RectangleF(pL, pT, pR - pL, pB - pT);

        // CheckBetween widens the band by eps of its width, so the coarse pass allows more than
        // the fine one.
        if (!CheckRectAdded(predictedRectPlus, predictedRectMinus, rect1, CoarseEpsHorizontal, CoarseEpsVertical))
        {
            return false;
        }

        int numberOfMovedObstacles = 0;
        int numberOfPastFrames = 0;
        double totalSimilarity = 0;
        MacroscopIndex markFrame = currentFrame.Index as MacroscopIndex;
        // Compares the new frame's pattern with every past frame, not only the fitted ones; a pair
        // is skipped unless both indexes are MacroscopIndex with a pattern.
        for (int i = 0; i < pastFrames.Count; ++i)
        {
            MacroscopIndex previousMarkFrame = pastFrames[i].Index as MacroscopIndex;
            if (previousMarkFrame != null && markFrame != null && previousMarkFrame.Pattern != null && markFrame.Pattern != null)
            {
                double frameSimilarity = ComputeSimilarity(previousMarkFrame, markFrame);
                totalSimilarity += frameSimilarity;
                if (frameSimilarity < Constants.SameObjectDistance)
                {
                    ++numberOfMovedObstacles;
                }
                ++numberOfPastFrames;
            }
        }
        // numberOfPastFrames counts only the past frames compared by pattern. Without any, the
        // value below is 0 and the fine and size checks decide.
        totalSimilarity = numberOfPastFrames > 0 ? totalSimilarity / numberOfPastFrames : double.PositiveInfinity;
        // Logistic in the average distance: 0.15 maps to 0.5, and a value above 0.99 needs an
        // average below about 0.058, since ln 99 / 50 ≈ 0.092.
        double realSimilarity = 1.0 / (1.0 + Math.Exp(50 * (totalSimilarity - 0.15)));
        similarity = realSimilarity;

        if (realSimilarity > 0.99)
        {
            return true;
        }

        // In the same example the fine margin is 0.333 × 0.125 ≈ 0.042, so each left or right edge
        // may be off by about 0.208 instead of 0.25.
        if (!CheckRectAdded(predictedRectPlus, predictedRectMinus, rect1, FineEpsHorizontal, FineEpsVertical))
        {
            return false;
        }

        // CheckIfRectangleIsMoved returns either 0 or SameObjectDistance, so only the 0 result
        // passes this comparison.
        return CheckIfRectangleIsMoved(rect0, rect1) < Constants.SameObjectDistance;
    }

    /// <summary>
    /// Accepts value within [minValue, maxValue] widened on both sides by eps times the band width;
    /// a zero-width band accepts only that exact value.
    /// </summary>
    private static bool CheckBetween(double minValue, double maxValue, double eps, double value)
    {
        double margin = (maxValue - minValue) * eps;
        return (value >= minValue - margin && value <= maxValue + margin);
    }

    /// <summary>
    /// Lagrange interpolation over up to the last three frames, evaluated at currentDate for each
    /// edge separately; the fitted frames need distinct times, since each weight divides by their
    /// difference. Example: frames at 0, 100 and 200 ms with currentDate at 300 ms get weights 1,
    /// -3 and 3, a quadratic extrapolation. A single frame gives that frame's box and a span of 0.
    /// </summary>
    public static void InterpolateRectangle(List<HistoryFrame> pastFrames, DateTime currentDate, out RectangleF predictedRect, out float predictedTimeSpan)
    {
        float predictedL = 0;
        float predictedT = 0;
        float predictedR = 0;
        float predictedB = 0;
        int numberOfFrames = Math.Max(0, pastFrames.Count - PredictionFrameCount);
        // Time from the earliest fitted frame to the last one.
        predictedTimeSpan = (float)(pastFrames.Last().Time - pastFrames[numberOfFrames].Time).TotalMilliseconds;
        DateTime[] frameDates = new DateTime[pastFrames.Count];
        for (int i = pastFrames.Count - 1; i >= numberOfFrames; --i)
        {
            frameDates[i] = pastFrames[i].Time;
        }
        for (int i = pastFrames.Count - 1; i >= numberOfFrames; --i)
        {
            DateTime dateI = frameDates[i];
            float weight = 1;
            for (int j = pastFrames.Count - 1; j >= numberOfFrames; --j)
            {
                if (i != j)
                {
                    DateTime dateJ = frameDates[j];
                    weight *= (float)((currentDate - dateJ).TotalMilliseconds / (dateI - dateJ).TotalMilliseconds);
                }
            }
            RectangleF rect = pastFrames[i].Rect;
            predictedL += weight * rect.Left;
            predictedT += weight * rect.Top;
            predictedR += weight * rect.Right;
            predictedB += weight * rect.Bottom;
        }
        predictedRect = new RectangleF(predictedL, predictedT, predictedR - predictedL, predictedB - predictedT);
    }

    private static bool CheckRectAdded(RectangleF rectPlus, RectangleF rectMinus, RectangleF actual, float epsHoriz, float epsVert)
    {
        return CheckBetween(rectPlus.Left, rectMinus.Left, epsHoriz, actual.Left) &&
            CheckBetween(rectPlus.Right, rectMinus.Right, epsHoriz, actual.Right) &&
            CheckBetween(rectPlus.Top, rectMinus.Top, epsVert, actual.Top) &&
            CheckBetween(rectPlus.Bottom, rectMinus.Bottom, epsVert, actual.Bottom);
    }

    /// <summary>
    /// Returns 0 when the box made of the larger width and larger height has less than twice the
    /// area of the box made of the smaller width and height, and otherwise SameObjectDistance; any
    /// side below 0.001 also gives SameObjectDistance. Example: 10×10 and 12×15 give 180 / 100 =
    /// 1.8, so 0.
    /// </summary>
    private static float CheckIfRectangleIsMoved(RectangleF rectangle1, RectangleF rectangle2)
    {
        float notMoved = (float)Constants.SameObjectDistance;

        float smallerWidth = Math.Min(rectangle1.Width, rectangle2.Width);
        float smallerHeight = Math.Min(rectangle1.Height, rectangle2.Height);
        if (smallerWidth < 0.001f || smallerHeight < 0.001f)
        {
            return notMoved;
        }

        float widthRatio = Math.Max(rectangle1.Width, rectangle2.Width);
        float heightRatio = Math.Max(rectangle1.Height, rectangle2.Height);

        if ((widthRatio * heightRatio) / (smallerWidth * smallerHeight) < 2)
        {
            return 0;
        }
        else
        {
            return notMoved;
        }
    }

    /// <summary>
    /// Runs a strong search of the past index for the current one, with SameObjectDistance as the
    /// limit, and returns the value FindMatches writes into similarity (starting from 0); the
    /// caller treats lower values as closer.
    /// </summary>
    private static double ComputeSimilarity(AbstractIndex pastIndex, AbstractIndex currentIndex)
    {
        IndexatorSearchParams indexatorSearchParams = new IndexatorSearchParams(currentIndex, Constants.SameObjectDistance);
        indexatorSearchParams.StrongSearch = true;

        double similarity = .0;
        pastIndex.FindMatches(indexatorSearchParams, ref similarity);

        return similarity;
    }
}
