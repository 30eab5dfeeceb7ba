/*
 * Decides whether a new detection continues a tracked history. IsMatch extrapolates the expected
 * box from the last three history entries to the detection's time, shifts it both ways by margins
 * that grow with the time gap, and rejects detections whose edges fall outside that band. It then
 * averages the appearance distance between the detection and each history entry, maps it to a
 * confidence, and accepts at once above 0.99; otherwise the detection must also pass a band half
 * as tolerant and be close in area to the last box.
 */
using Gardalor.Analysis;
using Gardalor.Archiving.InteractiveSearch;
using InteractiveSearch.Common;
using System;
using System.Collections.Generic;
using System.Linq;

//Дополнительные функции
internal static class PatternMatcher
{
    /// <summary>
    /// Number of latest history entries used for the box prediction.
    /// </summary>
    private const int IndexatedPatternsOffsetCount = 3;
    private const float XCenterDelta = 0.25f;
    private const float YDelta = 0.14f;
    private const float XCenterDeltaSmall = 0.125f;
    private const float YDeltaSmall = 0.07f;
    private const float Multiplier = 0.00125f;
    private const float MultiplierSmall = 0.0006f;

    /// <summary>
    /// history must hold at least one entry, since Last throws on an empty list. confidence stays 0
    /// on rejections made before the appearance check.
    /// </summary>
    public static bool IsMatch(TrackedPattern current, List<TrackedPattern> history, bool appearancePreferred, out double confidence)
    {
        TrackedPattern lastPattern = history.Last();
        confidence = 0d;
        var lastBox = lastPattern.BestBox;
        var currentBox = current.BestBox;
        GetPredictedBox(history, current.Time, out var predictedBox, out var historySpan);
        var timeDifference = (float)(current.Time - lastPattern.Time).TotalMilliseconds;
        // Narrows the margin as the gap shrinks relative to the span of recent history.
        var scale = timeDifference / (timeDifference + historySpan);
        if (timeDifference > 10000)
        {
            return false;
        }
        // Example: a 200 ms gap after a 600 ms span gives scale 0.25, a horizontal shift of 0.25 ×
        // 0.25 = 0.0625 and a vertical one of 0.12 × 0.25 = 0.03.
        var adjustX = Multiplier * timeDifference;
        var adjustY = MultiplierSmall * timeDifference;
        var left = predictedBox.Left + adjustX * scale;
        var right = predictedBox.Right + adjustX * scale;
        var top = predictedBox.Top + adjustY * scale;
        var bottom = predictedBox.Bottom + adjustY * scale;
        var negativeLeft = predictedBox.Left - adjustX * scale;
        var negativeRight = predictedBox.Right - adjustX * scale;
        var negativeTop = predictedBox.Top - adjustY * scale;
        var negativeBottom = predictedBox.Bottom - adjustY * scale;
        // The two rectangles are the predicted box translated back and forward by those shifts;
        // each edge of the current box is checked against the matching edges of both.
        var negativeRectangle = new System.Drawing.RectangleF(negativeLeft, negativeTop, negativeRight - negativeLeft, negativeBottom - negativeTop);
        var positiveRectangle = new System.Drawing.RectangleF(left, top, right - left, bottom - top);
        if (!IsBoxWithinBounds(negativeRectangle, positiveRectangle, currentBox, XCenterDelta, YDelta))
        {
            return false;
        }

        var i = 0;
        double sum = 0;
        var mcindex = current.Index as McIndex;
        foreach (TrackedPattern similarTrend in history)
        {
            var similarTrendIndex = similarTrend.Index as McIndex;
            if (similarTrendIndex?.ObjectIndex != null && mcindex?.ObjectIndex != null)
            {
                var objectSimilarity = CalculateObjectSimilarity(similarTrendIndex, mcindex);
                sum += objectSimilarity;
            }
            // i counts every entry, including ones without an object index, so those entries pull
            // the average distance toward 0.
            i++;
        }
        sum /= i;
        // Lower average distance means higher similarity: 0.15 gives 0.5, and the 0.99 bar is
        // passed only below roughly 0.058.
        var similarity = 1 / (1 + Math.Exp((50 * (sum - 0.15))));
        confidence = similarity;
        if (similarity > 0.99)
        {
            return true;
        }
        if (!IsBoxWithinBounds(negativeRectangle, positiveRectangle, currentBox, XCenterDeltaSmall, YDeltaSmall))
        {
            return false;
        }
        // Size is compared with the last observed box, not the predicted one.
        return HasSimilarSize(lastBox, currentBox);

    }
    /// <summary>
    /// The tolerance scales with the gap between the bounds: bounds 0.30 and 0.42 with ratio 0.25
    /// accept 0.27 to 0.45. With a zero time gap both bounds coincide and only an exact edge
    /// passes.
    /// </summary>
    private static bool IsValueWithinBounds(double lowerBound, double upperBound, double scalingRatio, double actualValue)
    {
        var margin = (upperBound - lowerBound) * scalingRatio;
        return actualValue >= lowerBound - margin && actualValue <= upperBound + margin;
    }

    /// <summary>
    /// Lagrange extrapolation: each of the last up to three boxes is weighted by the product of
    /// (time − other)/(own − other) over the other entries. Example: entries at 0, 100 and 200 ms
    /// predicted at 300 ms get weights 1, −3 and 3. A single entry gives its own box and a
    /// historySpan of 0.
    /// </summary>
    private static void GetPredictedBox(List<TrackedPattern> history, DateTime time, out System.Drawing.RectangleF predictedBox, out float historySpan)
    {
        var bestLeft = 0f;
        var bestTop = 0f;
        var bestRight = 0f;
        var bestBottom = 0f;
        var startTrend = Math.Max(0, history.Count - IndexatedPatternsOffsetCount);
        historySpan = (float)(history.Last().Time - history[startTrend].Time).TotalMilliseconds;
        DateTime[] times = new DateTime[history.Count];
        for (var i = history.Count - 1; i >= startTrend; i--)
        {
            times[i] = history[i].Time;
        }

        for (var trendIndex = history.Count - 1; trendIndex >= startTrend; trendIndex--)
        {
            var trendTime = times[trendIndex];
            var coefficient = 1f;
            for (var otherIndex = history.Count - 1; otherIndex >= startTrend; otherIndex--)
            {
                if (trendIndex != otherIndex)
                {
                    var otherTime = times[otherIndex];
                    coefficient *= (float)((time - otherTime).TotalMilliseconds / (trendTime - otherTime).TotalMilliseconds);
                }
            }
            var box = history[trendIndex].BestBox;
            bestLeft += coefficient * box.Left;
            bestTop += coefficient * box.Top;
            bestRight += coefficient * box.Right;
            bestBottom += coefficient * box.Bottom;
        }
        predictedBox = new System.Drawing.RectangleF(bestLeft, bestTop, bestRight - bestLeft, bestBottom - bestTop);
    }

    private static bool IsBoxWithinBounds(System.Drawing.RectangleF lowerBox, System.Drawing.RectangleF upperBox, System.Drawing.RectangleF actualBox, float xDelta,
        float yDelta)
    {
        return IsValueWithinBounds(lowerBox.Left, upperBox.Left, xDelta, actualBox.Left) &&
               IsValueWithinBounds(lowerBox.Right, upperBox.Right, xDelta, actualBox.Right) &&
               IsValueWithinBounds(lowerBox.Top, upperBox.Top, yDelta, actualBox.Top) &&
               IsValueWithinBounds(lowerBox.Bottom, upperBox.Bottom, yDelta, actualBox.Bottom);
    }

    /// <summary>
    /// Example: 0.10×0.20 and 0.12×0.22 give 0.0264 / 0.02 = 1.32, a match; the larger width and
    /// height may come from different boxes. Either dimension below 0.001 rejects.
    /// </summary>
    private static bool HasSimilarSize(System.Drawing.RectangleF firstBox, System.Drawing.RectangleF secondBox)
    {
        var minWidth = Math.Min(firstBox.Width, secondBox.Width);
        var minHeight = Math.Min(firstBox.Height, secondBox.Height);

        if (minWidth < 0.001f || minHeight < 0.001f)
        {
            return false;
        }

        var maxWidth = Math.Max(firstBox.Width, secondBox.Width);
        var maxHeight = Math.Max(firstBox.Height, secondBox.Height);

        return maxWidth * maxHeight / (minWidth * minHeight) < 2;
    }

    /// <summary>
    /// Called with a history entry as index and the current detection as pattern; the search uses
    /// the history entry's own object score, or 0 without one, and its distance output is returned
    /// as is. index must be an McIndex or the cast throws.
    /// </summary>
    private static float CalculateObjectSimilarity(MotionObjectIndex index, MotionObjectIndex pattern)
    {
        var mcIndex = (McIndex)index;
        var objectSize = 0d;

        if (mcIndex?.ObjectIndex != null)
        {
            objectSize = mcIndex.ObjectIndex.Score;
        }

        var indexatedParams = new IndexatorSearchParams(pattern, objectSize);
        index.CountPatternMatches(indexatedParams, out var patternDistance);
        return patternDistance;
    }
}
