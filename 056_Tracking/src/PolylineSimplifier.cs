/*
 * Reduces a polyline of blobs to its shape-defining points and returns them in their original
 * order, marking the kept ones through IsGoodApproxBlob. The public Simplify first keeps both ends
 * and the two points farthest apart, then splits each span between them at the point farthest from
 * its chord. Splitting recurses until no interior point deviates by at least the threshold.
 */
using Gardalor.Analysis.TrackerNS;
using System;
using System.Collections.Generic;
using System.Linq;

static class PolylineSimplifier
{
    private const int STOP = -1;
    static int GetDist(BlobEx blob1, BlobEx blob2)
    {
        int dx = blob1.Blob.x - blob2.Blob.x;
        int dy = blob1.Blob.y - blob2.Blob.y;

        return (int)Math.Round(Math.Sqrt(dx * dx + dy * dy));
    }

    /// <summary>
    /// Perpendicular distance from p to the line through a and b, computed as the cross product
    /// over the chord length. For a = (0,0), b = (10,0) and p = (5,3) this gives 30 / 10 = 3. A
    /// zero-length chord falls back to the distance from a.
    /// </summary>
    private static int GetChordDist(BlobEx a, BlobEx b, BlobEx p)
    {
        double dx = b.Blob.x - a.Blob.x;
        double dy = b.Blob.y - a.Blob.y;
        double len = Math.Sqrt(dx * dx + dy * dy);

        if (len == 0) return GetDist(a, p);

        return (int)Math.Round(Math.Abs(dx * (p.Blob.y - a.Blob.y) - dy * (p.Blob.x - a.Blob.x)) / len);
    }

    /// <summary>
    /// Compares all pairs, so the cost grows with the square of the count, and returns the farthest
    /// pair with index1 &lt; index2. If all points coincide, the indices keep the caller's zeros.
    /// </summary>
    private static bool GetMaxDistancePoint(IList<BlobEx> src, ref int index1, ref int index2)
    {
        if (src == null || src.Count < 2) return false;

        int iMax = 0;

        for (int i = src.Count - 1; i >= 0; i--)
        {
            BlobEx curr = src[i];

            for (int j = i - 1; j >= 0; j--)
            {
                BlobEx prev = src[j];
                int dist = GetDist(curr, prev);

                if (dist > iMax)
                {
                    iMax = dist;
                    index1 = j;
                    index2 = i;
                }
            }
        }

        return true;
    }

    private static int GetMaxDistancePoint(IList<BlobEx> src, int index0, int indexK, int stopThr)
    {
        if (index0 == indexK || index0 + 1 == indexK) return STOP;

        BlobEx point0 = src[index0];
        BlobEx pointK = src[indexK];
        BlobEx maxBlob = null;

        int iMax = 0;
        int iMaxIndex = STOP;

        for (int i = index0 + 1; i < indexK; i++)
        {
            BlobEx curr = src[i];

            // The score is the perpendicular distance to the chord of the span.
            int dist = GetChordDist(point0, pointK, curr);

            if (dist > iMax)
            {
                iMax = dist;
                maxBlob = curr;
                iMaxIndex = i;
            }
        }

        // Points exactly on the chord never qualify because iMax starts at 0, and a deviation
        // equal to stopThr still splits the span.
        if (iMaxIndex == STOP || iMax < stopThr) return STOP;

        point0.IsGoodApproxBlob = true;
        pointK.IsGoodApproxBlob = true;
        maxBlob.IsGoodApproxBlob = true;

        return iMaxIndex;
    }

    private static void Simplify(IList<BlobEx> src, int index0, int indexK, int stopThr)
    {
        int index = GetMaxDistancePoint(src, index0, indexK, stopThr);

        if (index == STOP) return;

        Simplify(src, index0, index, stopThr);
        Simplify(src, index, indexK, stopThr);
    }

    /// <summary>
    /// Returns null for fewer than two points; otherwise it refines the three spans from the first
    /// point to the farthest pair and on to the last.
    /// </summary>
    public static List<BlobEx> Simplify(IList<BlobEx> src, int stopThr)
    {
        int index1 = 0;
        int index2 = 0;

        if (!GetMaxDistancePoint(src, ref index1, ref index2)) return null;

        src[0].IsGoodApproxBlob = true;
        src[index1].IsGoodApproxBlob = true;
        src[index2].IsGoodApproxBlob = true;
        src[src.Count - 1].IsGoodApproxBlob = true;

        Simplify(src, 0, index1, stopThr);
        Simplify(src, index1, index2, stopThr);
        Simplify(src, index2, src.Count - 1, stopThr);

        return src.Where(b => b.IsGoodApproxBlob).ToList();
    }
}
