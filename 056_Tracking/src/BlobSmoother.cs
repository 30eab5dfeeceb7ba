/*
 * Smooths a track of blobs by replacing each blob's x, y, w and h with a weighted estimate built
 * from its neighbours, and writes the results into a new list of fresh entries of the same length.
 * Smooth picks the scheme from the count. Seven or more points use seven-sample windows: the first
 * and last three outputs come from the window at each end, and every other output comes from the
 * window centred on it. Three to six points use short formulas that fit a straight line through
 * three or five samples. Every weight set sums to its divisor, so a constant input comes back
 * unchanged, and each result is rounded and cast to ushort.
 */
using Gardalor.Analysis.TrackerNS;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Smooth method
/// </summary>
static class BlobSmoother
{
    /// <summary>
    /// Returns null for null or single-entry input, and the caller's own list for exactly two
    /// entries. Otherwise it returns a new list of the same length whose entries carry the smoothed
    /// x, y, w and h, with every other field left as new Blob() sets it.
    /// </summary>
    public static List<BlobEx> Smooth(List<BlobEx> src)
    {
        if (src == null || src.Count < 2) return null;

        // The list is returned as is rather than copied, so later changes to these entries, such
        // as flags set during simplification, reach the caller's objects.
        if (src.Count == 2) return src;  // can not reduce data points 
        
        var dst = new List<BlobEx>();
        // Creates exactly src.Count placeholder entries. The Approx methods overwrite their fields
        // in place by index, so dst must already match src in length before any of them runs.
        for (int i = src.Count; i > 0; i--)
        {
            var blob = new Blob();
            dst.Add(new BlobEx(ref blob));
        }

        // With seven or more points each output index is written once. For a count of 7,
        // ApproxFirst3PointsOf7 writes 0 to 2, the loop runs only for i = 3 with source window
        // 0..6, and ApproxEnd3PointsOf7 writes 4 to 6.
        if (dst.Count > 6)
        {
            ApproxFirst3PointsOf7(src, dst);

            // Output i reads the window src[i-3..i+3] centred on it, which is why the loop stops
            // three short of each end.
            for (int i = 3; i < src.Count - 3; i++) 
            {
                ApproxMiddlePointOf7(src, i - 3, dst, i);
            }
            ApproxEnd3PointsOf7(src, dst);
        }
        else
        {
            // Only counts 3 to 6 reach this switch, so the default branch is never taken.
            switch (dst.Count)
            {
                case 3: Approx3Points(src, dst);
                    break;
                case 4: Approx4Points(src, dst);
                    break;
                case 5: Approx5Points(src, dst);
                    break;
                case 6: Approx6Points(src, dst);
                    break;
                default: break;
            }
        }
        return dst;
    }

    /// <summary>
    /// Fills dst[0..2] from src[0..6]. Each row of weights sums to 42 and reproduces any cubic
    /// sequence exactly. The rows evaluate at the first, second and third sample of the window
    /// rather than its centre, so the ends are estimated without samples before index 0.
    /// </summary>
    static void ApproxFirst3PointsOf7(IList<BlobEx> src, IList<BlobEx> dst)
    {
        BlobEx f0 = src[0];
        BlobEx f1 = src[1];
        BlobEx f2 = src[2];
        BlobEx f3 = src[3];
        BlobEx f4 = src[4];
        BlobEx f5 = src[5];
        BlobEx f6 = src[6];

        BlobEx res0 = dst[0];

        // Worked example with x = 10, 12, 14, 16, 18, 20, 22: 39*10 + 8*12 - 4*(14 + 16 - 20) + 18
        // - 2*22 = 420, and 420 / 42 = 10, so a straight line comes back unchanged. Math.Round
        // uses its default midpoint-to-even rule, so an exact .5 goes to the nearest even integer.
        res0.Blob.x = (ushort)Math.Round((39 * f0.Blob.x + 8 * f1.Blob.x - 4 * (f2.Blob.x + f3.Blob.x - f5.Blob.x) + f4.Blob.x - 2 * f6.Blob.x) / 42.0);
        res0.Blob.y = (ushort)Math.Round((39 * f0.Blob.y + 8 * f1.Blob.y - 4 * (f2.Blob.y + f3.Blob.y - f5.Blob.y) + f4.Blob.y - 2 * f6.Blob.y) / 42.0);
        res0.Blob.w = (ushort)Math.Round((39 * f0.Blob.w + 8 * f1.Blob.w - 4 * (f2.Blob.w + f3.Blob.w - f5.Blob.w) + f4.Blob.w - 2 * f6.Blob.w) / 42.0);
        res0.Blob.h = (ushort)Math.Round((39 * f0.Blob.h + 8 * f1.Blob.h - 4 * (f2.Blob.h + f3.Blob.h - f5.Blob.h) + f4.Blob.h - 2 * f6.Blob.h) / 42.0);

        BlobEx res1 = dst[1];

        // Same window evaluated at the second sample; for the line above the sum is 504, and 504 /
        // 42 = 12.
        res1.Blob.x = (ushort)Math.Round((8 * f0.Blob.x + 19 * f1.Blob.x + 16 * f2.Blob.x + 6 * f3.Blob.x - 4 * f4.Blob.x - 7 * f5.Blob.x + 4 * f6.Blob.x) / 42.0);
        res1.Blob.y = (ushort)Math.Round((8 * f0.Blob.y + 19 * f1.Blob.y + 16 * f2.Blob.y + 6 * f3.Blob.y - 4 * f4.Blob.y - 7 * f5.Blob.y + 4 * f6.Blob.y) / 42.0);
        res1.Blob.w = (ushort)Math.Round((8 * f0.Blob.w + 19 * f1.Blob.w + 16 * f2.Blob.w + 6 * f3.Blob.w - 4 * f4.Blob.w - 7 * f5.Blob.w + 4 * f6.Blob.w) / 42.0);
        res1.Blob.h = (ushort)Math.Round((8 * f0.Blob.h + 19 * f1.Blob.h + 16 * f2.Blob.h + 6 * f3.Blob.h - 4 * f4.Blob.h - 7 * f5.Blob.h + 4 * f6.Blob.h) / 42.0);

        BlobEx res2 = dst[2];

        // Third sample of the window; for the same line the sum is 588, and 588 / 42 = 14.
        res2.Blob.x = (ushort)Math.Round((-4 * f0.Blob.x + 16 * f1.Blob.x + 19 * f2.Blob.x + 12 * f3.Blob.x + 2 * f4.Blob.x - 4 * f5.Blob.x + f6.Blob.x) / 42.0);
        res2.Blob.y = (ushort)Math.Round((-4 * f0.Blob.y + 16 * f1.Blob.y + 19 * f2.Blob.y + 12 * f3.Blob.y + 2 * f4.Blob.y - 4 * f5.Blob.y + f6.Blob.y) / 42.0);
        res2.Blob.w = (ushort)Math.Round((-4 * f0.Blob.w + 16 * f1.Blob.w + 19 * f2.Blob.w + 12 * f3.Blob.w + 2 * f4.Blob.w - 4 * f5.Blob.w + f6.Blob.w) / 42.0);
        res2.Blob.h = (ushort)Math.Round((-4 * f0.Blob.h + 16 * f1.Blob.h + 19 * f2.Blob.h + 12 * f3.Blob.h + 2 * f4.Blob.h - 4 * f5.Blob.h + f6.Blob.h) / 42.0);
    }

    /// <summary>
    /// Smooths one interior point. It reads the seven samples starting at index0Src and writes
    /// dst[indexDst], which Smooth always sets to index0Src + 3, the window centre. The weights -2,
    /// 3, 6, 7, 6, 3, -2 over 21 are the seven-point least-squares quadratic smoothing weights.
    /// </summary>
    static void ApproxMiddlePointOf7(IList<BlobEx> src, int index0Src, IList<BlobEx> dst, int indexDst)
    {
        BlobEx f0 = src[index0Src];
        BlobEx f1 = src[index0Src + 1];
        BlobEx f2 = src[index0Src + 2];
        BlobEx f3 = src[index0Src + 3];
        BlobEx f4 = src[index0Src + 4];
        BlobEx f5 = src[index0Src + 5];
        BlobEx f6 = src[index0Src + 6];

        BlobEx res = dst[indexDst];

        // Example with x = 10, 12, ..., 22: 7*16 + 6*(14 + 18) + 3*(12 + 20) - 2*(10 + 22) = 336,
        // and 336 / 21 = 16, which is the centre value itself.
        res.Blob.x = (ushort)Math.Round((7 * f3.Blob.x + 6 * (f2.Blob.x + f4.Blob.x) + 3 * (f1.Blob.x + f5.Blob.x) - 2 * (f0.Blob.x + f6.Blob.x)) / 21.0);
        res.Blob.y = (ushort)Math.Round((7 * f3.Blob.y + 6 * (f2.Blob.y + f4.Blob.y) + 3 * (f1.Blob.y + f5.Blob.y) - 2 * (f0.Blob.y + f6.Blob.y)) / 21.0);
        res.Blob.w = (ushort)Math.Round((7 * f3.Blob.w + 6 * (f2.Blob.w + f4.Blob.w) + 3 * (f1.Blob.w + f5.Blob.w) - 2 * (f0.Blob.w + f6.Blob.w)) / 21.0);
        res.Blob.h = (ushort)Math.Round((7 * f3.Blob.h + 6 * (f2.Blob.h + f4.Blob.h) + 3 * (f1.Blob.h + f5.Blob.h) - 2 * (f0.Blob.h + f6.Blob.h)) / 21.0);
    }

    /// <summary>
    /// Mirrors ApproxFirst3PointsOf7 on the last seven samples, applying the same weight rows with
    /// the window reversed and writing the last three outputs.
    /// </summary>
    static void ApproxEnd3PointsOf7(IList<BlobEx> src, IList<BlobEx> dst)
    {
        // Needs src.Count >= 7. Both bases are counted from the end, so dst and src must have the
        // same count for the outputs to line up with their samples.
        int baseSrc = src.Count - 7;
        BlobEx f0 = src[baseSrc];
        BlobEx f1 = src[baseSrc + 1];
        BlobEx f2 = src[baseSrc + 2];
        BlobEx f3 = src[baseSrc + 3];
        BlobEx f4 = src[baseSrc + 4];
        BlobEx f5 = src[baseSrc + 5];
        BlobEx f6 = src[baseSrc + 6];

        int baseDst = dst.Count - 3;
        BlobEx res0 = dst[baseDst];
        BlobEx res1 = dst[baseDst + 1];
        BlobEx res2 = dst[baseDst + 2];

        // Third-from-last output, mirroring the third output of the start window; the weight 19
        // falls on f4, the sample at the same position.
        res0.Blob.x = (ushort)Math.Round((-4 * f6.Blob.x + 16 * f5.Blob.x + 19 * f4.Blob.x + 12 * f3.Blob.x + 2 * f2.Blob.x - 4 * f1.Blob.x + f0.Blob.x) / 42.0);
        res0.Blob.y = (ushort)Math.Round((-4 * f6.Blob.y + 16 * f5.Blob.y + 19 * f4.Blob.y + 12 * f3.Blob.y + 2 * f2.Blob.y - 4 * f1.Blob.y + f0.Blob.y) / 42.0);
        res0.Blob.w = (ushort)Math.Round((-4 * f6.Blob.w + 16 * f5.Blob.w + 19 * f4.Blob.w + 12 * f3.Blob.w + 2 * f2.Blob.w - 4 * f1.Blob.w + f0.Blob.w) / 42.0);
        res0.Blob.h = (ushort)Math.Round((-4 * f6.Blob.h + 16 * f5.Blob.h + 19 * f4.Blob.h + 12 * f3.Blob.h + 2 * f2.Blob.h - 4 * f1.Blob.h + f0.Blob.h) / 42.0);

        res1.Blob.x = (ushort)Math.Round((8 * f6.Blob.x + 19 * f5.Blob.x + 16 * f4.Blob.x + 6 * f3.Blob.x - 4 * f2.Blob.x - 7 * f1.Blob.x + 4 * f0.Blob.x) / 42.0);
        res1.Blob.y = (ushort)Math.Round((8 * f6.Blob.y + 19 * f5.Blob.y + 16 * f4.Blob.y + 6 * f3.Blob.y - 4 * f2.Blob.y - 7 * f1.Blob.y + 4 * f0.Blob.y) / 42.0);
        res1.Blob.w = (ushort)Math.Round((8 * f6.Blob.w + 19 * f5.Blob.w + 16 * f4.Blob.w + 6 * f3.Blob.w - 4 * f2.Blob.w - 7 * f1.Blob.w + 4 * f0.Blob.w) / 42.0);
        res1.Blob.h = (ushort)Math.Round((8 * f6.Blob.h + 19 * f5.Blob.h + 16 * f4.Blob.h + 6 * f3.Blob.h - 4 * f2.Blob.h - 7 * f1.Blob.h + 4 * f0.Blob.h) / 42.0);

        // The last output mirrors the first, with weight 39 on the final sample f6.
        res2.Blob.x = (ushort)Math.Round((39 * f6.Blob.x + 8 * f5.Blob.x - 4 * (f4.Blob.x + f3.Blob.x - f1.Blob.x) + f2.Blob.x - 2 * f0.Blob.x) / 42.0);
        res2.Blob.y = (ushort)Math.Round((39 * f6.Blob.y + 8 * f5.Blob.y - 4 * (f4.Blob.y + f3.Blob.y - f1.Blob.y) + f2.Blob.y - 2 * f0.Blob.y) / 42.0);
        res2.Blob.w = (ushort)Math.Round((39 * f6.Blob.w + 8 * f5.Blob.w - 4 * (f4.Blob.w + f3.Blob.w - f1.Blob.w) + f2.Blob.w - 2 * f0.Blob.w) / 42.0);
        res2.Blob.h = (ushort)Math.Round((39 * f6.Blob.h + 8 * f5.Blob.h - 4 * (f4.Blob.h + f3.Blob.h - f1.Blob.h) + f2.Blob.h - 2 * f0.Blob.h) / 42.0);
    }

    /// <summary>
    /// Each end gets the value at that end of the least-squares straight line through all three
    /// points, and the middle gets their mean. With x = 4, 6, 11 the first output is (20 + 12 - 11)
    /// / 6 = 3.5, which Math.Round takes to 4, and the middle output is 7.
    /// </summary>
    static void Approx3Points(IList<BlobEx> src, IList<BlobEx> dst)
    {
        BlobEx f0 = src[0];
        BlobEx f1 = src[1];
        BlobEx f2 = src[2];

        BlobEx res0 = dst[0];
        BlobEx res1 = dst[1];
        BlobEx res2 = dst[2];

        res0.Blob.x = (ushort)Math.Round((5 * f0.Blob.x + 2 * f1.Blob.x - f2.Blob.x) / 6.0);
        res0.Blob.y = (ushort)Math.Round((5 * f0.Blob.y + 2 * f1.Blob.y - f2.Blob.y) / 6.0);

        res1.Blob.x = (ushort)Math.Round((1 * f0.Blob.x + 1 * f1.Blob.x + 1 * f2.Blob.x) / 3.0);
        res1.Blob.y = (ushort)Math.Round((1 * f0.Blob.y + 1 * f1.Blob.y + 1 * f2.Blob.y) / 3.0);

        res2.Blob.x = (ushort)Math.Round((5 * f2.Blob.x + 2 * f1.Blob.x - f0.Blob.x) / 6.0);
        res2.Blob.y = (ushort)Math.Round((5 * f2.Blob.y + 2 * f1.Blob.y - f0.Blob.y) / 6.0);

        res0.Blob.w = (ushort)Math.Round((5 * f0.Blob.w + 2 * f1.Blob.w - f2.Blob.w) / 6.0);
        res0.Blob.h = (ushort)Math.Round((5 * f0.Blob.h + 2 * f1.Blob.h - f2.Blob.h) / 6.0);

        res1.Blob.w = (ushort)Math.Round((1 * f0.Blob.w + 1 * f1.Blob.w + 1 * f2.Blob.w) / 3.0);
        res1.Blob.h = (ushort)Math.Round((1 * f0.Blob.h + 1 * f1.Blob.h + 1 * f2.Blob.h) / 3.0);

        res2.Blob.w = (ushort)Math.Round((5 * f2.Blob.w + 2 * f1.Blob.w - f0.Blob.w) / 6.0);
        res2.Blob.h = (ushort)Math.Round((5 * f2.Blob.h + 2 * f1.Blob.h - f0.Blob.h) / 6.0);
    }

    /// <summary>
    /// Each output uses three of the four points: the first two use f0..f2 and the last two use
    /// f1..f3. Ends take the straight-line fit value and inner points take the window mean.
    /// </summary>
    static void Approx4Points(IList<BlobEx> src, IList<BlobEx> dst)
    {
        BlobEx f0 = src[0];
        BlobEx f1 = src[1];
        BlobEx f2 = src[2];
        BlobEx f3 = src[3];

        BlobEx res0 = dst[0];
        BlobEx res1 = dst[1];
        BlobEx res2 = dst[2];
        BlobEx res3 = dst[3];

        res0.Blob.x = (ushort)Math.Round((5 * f0.Blob.x + 2 * f1.Blob.x - f2.Blob.x) / 6.0);
        res0.Blob.y = (ushort)Math.Round((5 * f0.Blob.y + 2 * f1.Blob.y - f2.Blob.y) / 6.0);

        res1.Blob.x = (ushort)Math.Round((1 * f0.Blob.x + 1 * f1.Blob.x + 1 * f2.Blob.x) / 3.0);
        res1.Blob.y = (ushort)Math.Round((1 * f0.Blob.y + 1 * f1.Blob.y + 1 * f2.Blob.y) / 3.0);

        res2.Blob.x = (ushort)Math.Round((1 * f1.Blob.x + 1 * f2.Blob.x + 1 * f3.Blob.x) / 3.0);
        res2.Blob.y = (ushort)Math.Round((1 * f1.Blob.y + 1 * f2.Blob.y + 1 * f3.Blob.y) / 3.0);

        res3.Blob.x = (ushort)Math.Round((5 * f3.Blob.x + 2 * f2.Blob.x - f1.Blob.x) / 6.0);
        res3.Blob.y = (ushort)Math.Round((5 * f3.Blob.y + 2 * f2.Blob.y - f1.Blob.y) / 6.0);

        res0.Blob.w = (ushort)Math.Round((5 * f0.Blob.w + 2 * f1.Blob.w - f2.Blob.w) / 6.0);
        res0.Blob.h = (ushort)Math.Round((5 * f0.Blob.h + 2 * f1.Blob.h - f2.Blob.h) / 6.0);

        res1.Blob.w = (ushort)Math.Round((1 * f0.Blob.w + 1 * f1.Blob.w + 1 * f2.Blob.w) / 3.0);
        res1.Blob.h = (ushort)Math.Round((1 * f0.Blob.h + 1 * f1.Blob.h + 1 * f2.Blob.h) / 3.0);

        res2.Blob.w = (ushort)Math.Round((1 * f1.Blob.w + 1 * f2.Blob.w + 1 * f3.Blob.w) / 3.0);
        res2.Blob.h = (ushort)Math.Round((1 * f1.Blob.h + 1 * f2.Blob.h + 1 * f3.Blob.h) / 3.0);

        res3.Blob.w = (ushort)Math.Round((5 * f3.Blob.w + 2 * f2.Blob.w - f1.Blob.w) / 6.0);
        res3.Blob.h = (ushort)Math.Round((5 * f3.Blob.h + 2 * f2.Blob.h - f1.Blob.h) / 6.0);
    }

    /// <summary>
    /// Every output comes from the least-squares straight line through all five points, evaluated
    /// at that output's position. The weights (3, 2, 1, 0, -1)/5, (4, 3, 2, 1, 0)/10 and the plain
    /// mean are that line at the first, second and centre sample.
    /// </summary>
    static void Approx5Points(IList<BlobEx> src, IList<BlobEx> dst)
    {
        BlobEx f0 = src[0];
        BlobEx f1 = src[1];
        BlobEx f2 = src[2];
        BlobEx f3 = src[3];
        BlobEx f4 = src[4];

        BlobEx res0 = dst[0];
        BlobEx res1 = dst[1];
        BlobEx res2 = dst[2];
        BlobEx res3 = dst[3];
        BlobEx res4 = dst[4];

        // Example with x = 0, 10, 20, 30, 40: (0 + 20 + 20 - 40) / 5 = 0, so a straight line
        // passes unchanged; f3 has weight 0 and is left out of the sum.
        res0.Blob.x = (ushort)Math.Round((3 * f0.Blob.x + 2 * f1.Blob.x + 1 * f2.Blob.x - 1 * f4.Blob.x) / 5.0);
        res0.Blob.y = (ushort)Math.Round((3 * f0.Blob.y + 2 * f1.Blob.y + 1 * f2.Blob.y - 1 * f4.Blob.y) / 5.0);

        // For the same line, (0 + 30 + 40 + 30) / 10 = 10.
        res1.Blob.x = (ushort)Math.Round((4 * f0.Blob.x + 3 * f1.Blob.x + 2 * f2.Blob.x + 1 * f3.Blob.x) / 10.0);
        res1.Blob.y = (ushort)Math.Round((4 * f0.Blob.y + 3 * f1.Blob.y + 2 * f2.Blob.y + 1 * f3.Blob.y) / 10.0);

        res2.Blob.x = (ushort)Math.Round((1 * f0.Blob.x + 1 * f1.Blob.x + 1 * f2.Blob.x + 1 * f3.Blob.x + 1 * f4.Blob.x) / 5.0);
        res2.Blob.y = (ushort)Math.Round((1 * f0.Blob.y + 1 * f1.Blob.y + 1 * f2.Blob.y + 1 * f3.Blob.y + 1 * f4.Blob.y) / 5.0);

        res3.Blob.x = (ushort)Math.Round((4 * f4.Blob.x + 3 * f3.Blob.x + 2 * f2.Blob.x + 1 * f1.Blob.x) / 10.0);
        res3.Blob.y = (ushort)Math.Round((4 * f4.Blob.y + 3 * f3.Blob.y + 2 * f2.Blob.y + 1 * f1.Blob.y) / 10.0);

        res4.Blob.x = (ushort)Math.Round((3 * f4.Blob.x + 2 * f3.Blob.x + 1 * f2.Blob.x - 1 * f0.Blob.x) / 5.0);
        res4.Blob.y = (ushort)Math.Round((3 * f4.Blob.y + 2 * f3.Blob.y + 1 * f2.Blob.y - 1 * f0.Blob.y) / 5.0);

        res0.Blob.w = (ushort)Math.Round((3 * f0.Blob.w + 2 * f1.Blob.w + 1 * f2.Blob.w - 1 * f4.Blob.w) / 5.0);
        res0.Blob.h = (ushort)Math.Round((3 * f0.Blob.h + 2 * f1.Blob.h + 1 * f2.Blob.h - 1 * f4.Blob.h) / 5.0);

        res1.Blob.w = (ushort)Math.Round((4 * f0.Blob.w + 3 * f1.Blob.w + 2 * f2.Blob.w + 1 * f3.Blob.w) / 10.0);
        res1.Blob.h = (ushort)Math.Round((4 * f0.Blob.h + 3 * f1.Blob.h + 2 * f2.Blob.h + 1 * f3.Blob.h) / 10.0);

        res2.Blob.w = (ushort)Math.Round((1 * f0.Blob.w + 1 * f1.Blob.w + 1 * f2.Blob.w + 1 * f3.Blob.w + 1 * f4.Blob.w) / 5.0);
        res2.Blob.h = (ushort)Math.Round((1 * f0.Blob.h + 1 * f1.Blob.h + 1 * f2.Blob.h + 1 * f3.Blob.h + 1 * f4.Blob.h) / 5.0);

        res3.Blob.w = (ushort)Math.Round((4 * f4.Blob.w + 3 * f3.Blob.w + 2 * f2.Blob.w + 1 * f1.Blob.w) / 10.0);
        res3.Blob.h = (ushort)Math.Round((4 * f4.Blob.h + 3 * f3.Blob.h + 2 * f2.Blob.h + 1 * f1.Blob.h) / 10.0);

        res4.Blob.w = (ushort)Math.Round((3 * f4.Blob.w + 2 * f3.Blob.w + 1 * f2.Blob.w - 1 * f0.Blob.w) / 5.0);
        res4.Blob.h = (ushort)Math.Round((3 * f4.Blob.h + 2 * f3.Blob.h + 1 * f2.Blob.h - 1 * f0.Blob.h) / 5.0);
    }

    /// <summary>
    /// The first three outputs use the five-point line fit over f0..f4, and the last three use the
    /// same fit over f1..f5. So res2 and res3 are the means of windows that are offset by one
    /// sample.
    /// </summary>
    static void Approx6Points(IList<BlobEx> src, IList<BlobEx> dst)
    {
        BlobEx f0 = src[0];
        BlobEx f1 = src[1];
        BlobEx f2 = src[2];
        BlobEx f3 = src[3];
        BlobEx f4 = src[4];
        BlobEx f5 = src[5];

        BlobEx res0 = dst[0];
        BlobEx res1 = dst[1];
        BlobEx res2 = dst[2];
        BlobEx res3 = dst[3];
        BlobEx res4 = dst[4];
        BlobEx res5 = dst[5];

        res0.Blob.x = (ushort)Math.Round((3 * f0.Blob.x + 2 * f1.Blob.x + 1 * f2.Blob.x - 1 * f4.Blob.x) / 5.0);
        res0.Blob.y = (ushort)Math.Round((3 * f0.Blob.y + 2 * f1.Blob.y + 1 * f2.Blob.y - 1 * f4.Blob.y) / 5.0);

        res1.Blob.x = (ushort)Math.Round((4 * f0.Blob.x + 3 * f1.Blob.x + 2 * f2.Blob.x + 1 * f3.Blob.x) / 10.0);
        res1.Blob.y = (ushort)Math.Round((4 * f0.Blob.y + 3 * f1.Blob.y + 2 * f2.Blob.y + 1 * f3.Blob.y) / 10.0);

        res2.Blob.x = (ushort)Math.Round((1 * f0.Blob.x + 1 * f1.Blob.x + 1 * f2.Blob.x + 1 * f3.Blob.x + 1 * f4.Blob.x) / 5.0);
        res2.Blob.y = (ushort)Math.Round((1 * f0.Blob.y + 1 * f1.Blob.y + 1 * f2.Blob.y + 1 * f3.Blob.y + 1 * f4.Blob.y) / 5.0);

        res3.Blob.x = (ushort)Math.Round((1 * f1.Blob.x + 1 * f2.Blob.x + 1 * f3.Blob.x + 1 * f4.Blob.x + 1 * f5.Blob.x) / 5.0);
        res3.Blob.y = (ushort)Math.Round((1 * f1.Blob.y + 1 * f2.Blob.y + 1 * f3.Blob.y + 1 * f4.Blob.y + 1 * f5.Blob.y) / 5.0);

        res4.Blob.x = (ushort)Math.Round((4 * f5.Blob.x + 3 * f4.Blob.x + 2 * f3.Blob.x + 1 * f2.Blob.x) / 10.0);
        res4.Blob.y = (ushort)Math.Round((4 * f5.Blob.y + 3 * f4.Blob.y + 2 * f3.Blob.y + 1 * f2.Blob.y) / 10.0);

        res5.Blob.x = (ushort)Math.Round((3 * f5.Blob.x + 2 * f4.Blob.x + 1 * f3.Blob.x - 1 * f1.Blob.x) / 5.0);
        res5.Blob.y = (ushort)Math.Round((3 * f5.Blob.y + 2 * f4.Blob.y + 1 * f3.Blob.y - 1 * f1.Blob.y) / 5.0);

        res0.Blob.w = (ushort)Math.Round((3 * f0.Blob.w + 2 * f1.Blob.w + 1 * f2.Blob.w - 1 * f4.Blob.w) / 5.0);
        res0.Blob.h = (ushort)Math.Round((3 * f0.Blob.h + 2 * f1.Blob.h + 1 * f2.Blob.h - 1 * f4.Blob.h) / 5.0);

        res1.Blob.w = (ushort)Math.Round((4 * f0.Blob.w + 3 * f1.Blob.w + 2 * f2.Blob.w + 1 * f3.Blob.w) / 10.0);
        res1.Blob.h = (ushort)Math.Round((4 * f0.Blob.h + 3 * f1.Blob.h + 2 * f2.Blob.h + 1 * f3.Blob.h) / 10.0);

        res2.Blob.w = (ushort)Math.Round((1 * f0.Blob.w + 1 * f1.Blob.w + 1 * f2.Blob.w + 1 * f3.Blob.w + 1 * f4.Blob.w) / 5.0);
        res2.Blob.h = (ushort)Math.Round((1 * f0.Blob.h + 1 * f1.Blob.h + 1 * f2.Blob.h + 1 * f3.Blob.h + 1 * f4.Blob.h) / 5.0);

        res3.Blob.w = (ushort)Math.Round((1 * f1.Blob.w + 1 * f2.Blob.w + 1 * f3.Blob.w + 1 * f4.Blob.w + 1 * f5.Blob.w) / 5.0);
        res3.Blob.h = (ushort)Math.Round((1 * f1.Blob.h + 1 * f2.Blob.h + 1 * f3.Blob.h + 1 * f4.Blob.h + 1 * f5.Blob.h) / 5.0);

        res4.Blob.w = (ushort)Math.Round((4 * f5.Blob.w + 3 * f4.Blob.w + 2 * f3.Blob.w + 1 * f2.Blob.w) / 10.0);
        res4.Blob.h = (ushort)Math.Round((4 * f5.Blob.h + 3 * f4.Blob.h + 2 * f3.Blob.h + 1 * f2.Blob.h) / 10.0);

        res5.Blob.w = (ushort)Math.Round((3 * f5.Blob.w + 2 * f4.Blob.w + 1 * f3.Blob.w - 1 * f1.Blob.w) / 5.0);
        res5.Blob.h = (ushort)Math.Round((3 * f5.Blob.h + 2 * f4.Blob.h + 1 * f3.Blob.h - 1 * f1.Blob.h) / 5.0);
    }
}
