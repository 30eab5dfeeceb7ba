/*
 * Scores how far apart two ObjectIndex sample sets are, from each sample's converted color
 * channels, HSV values, weight and grid number. ComputeDistance sizes the reusable ObjectFeatures
 * buffers, zeroes them and copies each sample's converted color and weight into them. It then
 * picks one of two scorers by b.UseDenseClustering: a per-grid greedy weight-matching cost, or a
 * pass/fail test that returns a Defaults-based value or 0. All tuning values live in static fields
 * shared by every instance and set by UpdateConstants, and maxGrids, the per-grid buffer length,
 * is the largest grid count any constructor has seen. Subclasses supply per-grid slope and
 * fallback values for the matching cost.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public abstract class CostEvaluator
{
    /// <summary>
    /// Weights and per-grid masses at or below this are treated as empty; it is also the default
    /// minimum in IsPointFirstMassValid and the starting value of the per-grid maxima.
    /// </summary>
    const double DOUBLE_EPSILON = 1e-4;

    static double _MinColorDiff;
    static double _MinDepthDiff;
    /// <summary>
    /// Tolerance used with _colorDiffMultUsingDepth only in the depth scorer, which overwrites them
    /// with 10 and 16 on every call, so after its first run the UpdateConstants values for both are
    /// replaced for all instances.
    /// </summary>
    static double _distX4;
    static double _colorDiffMultUsingDepth;
    /// <summary>
    /// Extra multiplier in ComputeEdgeCost whose effect fades as the two samples' LumaFast values
    /// grow.
    /// </summary>
    static double _colorDiffMultMax;
    /// <summary>
    /// Per-unit cost charged for weight left unmatched on either side in
    /// CalcCostMaxCudaRGBDWithoutDepth2.
    /// </summary>
    static double _MinRgbAndDepthDiff;
    /// <summary>
    /// Final divisor of CalcCostMaxCudaRGBDWithoutDepth2's result.
    /// </summary>
    static double _HSVDiff;
    /// <summary>
    /// Weights of the channel 2/3 distance and of the channel-1 difference in ComputeEdgeCost.
    /// </summary>
    static double _colorWeight;
    static double _lightWeight;
    /// <summary>
    /// Fraction of each grid's largest sample weight that a sample must reach to count in the depth
    /// scorer.
    /// </summary>
    static double _ValDiff;
    /// <summary>
    /// Cached reciprocals used by LumaFast, refreshed only in UpdateConstants so they track
    /// _MinColorDiff and _MinDepthDiff; a zero divisor yields infinity, not an exception.
    /// </summary>
    static double _oneOverMinColorDiff;
    static double _oneOverMinDepthDiff;
    /// <summary>
    /// Static and only ever raised by the constructor, so it is the largest grid count of any
    /// instance created so far and sizes the per-grid buffers for all of them; -1 means none
    /// created yet.
    /// </summary>
    static int maxGrids = -1;

    /// <summary>
    /// Per-grid multiplier and empty-grid value used by CalcCostMaxCudaRGBDWithoutDepth2 for grids
    /// 1 to maxGrids-1; since maxGrids is shared, indices can exceed the count this instance was
    /// built with.
    /// </summary>
    protected abstract double GetSlope(int i);
    protected abstract double GetFallbackValue(int i);

    /// <summary>
    /// Copies tuning values into the shared static fields, so a call affects every evaluator at
    /// once.
    /// </summary>
    public static void UpdateConstants(CompareIndexParams a)
    {
        _MinRgbAndDepthDiff = a.NoEquivalenceThreshold;
        _MinColorDiff = a.MinColorA;
        _MinDepthDiff = a.MinColorB;
        _distX4 = a.MinColorDistance;
        _colorDiffMultUsingDepth = a.MaxColorDistance;
        _colorDiffMultMax = a.DistanceWeight;
        _lightWeight = a.LightWeight;
        _HSVDiff = a.CostScale;
        _colorWeight = a.ColorWeight;
        _ValDiff = a.MinPartCommon;
        _oneOverMinColorDiff = 1.0 / _MinColorDiff;
        _oneOverMinDepthDiff = 1.0 / _MinDepthDiff;
    }

    /// <summary>
    /// Loads the default CompareIndexParams so the statics hold values before any UpdateConstants
    /// call.
    /// </summary>
    static CostEvaluator()
    {
        maxGrids = -1;
        UpdateConstants(new CompareIndexParams());
    }

    protected CostEvaluator(int a)
    {
        if (a > maxGrids)
        {
            maxGrids = a;
        }
    }

    /// <summary>
    /// Returns 100500 when either side has no samples. Otherwise the three buffer steps must run in
    /// this order: GrowToBoth may swap in new arrays, ClearToSlide wipes values and consumed
    /// weights left by the previous call, and FillToSlide writes the current samples, a into slots
    /// 08-14 and b into 01-07.
    /// </summary>
    public double ComputeDistance(ObjectIndex a, ObjectIndex b, ObjectFeatures c, ComputeContext g)
    {
        int aClusters = a.Samples.Count;
        int bClusters = b.Samples.Count;

        if (aClusters == 0 || bClusters == 0)
        {
            return 100500.0;
        }

        GrowToBoth(aClusters, bClusters, c);
        ClearToSlide(c);
        FillToSlide(a, b, c);

        if (b.UseDenseClustering)
        {
            return CalcCostMaxCudaRGBDUsingDepth(a, b, c, g);
        }

        return CalcCostMaxCudaRGBDWithoutDepth2(a, b, c, g);
    }

    /// <summary>
    /// Clears whole arrays, not just the used prefix, so slots beyond the current sample counts and
    /// the colors of skipped samples read as zero.
    /// </summary>
    static void ClearToSlide(ObjectFeatures a)
    {
        Array.Clear(a.FeatureValues15, 0, a.FeatureValues15.Length);
        Array.Clear(a.FeatureValues16, 0, a.FeatureValues16.Length);
        Array.Clear(a.FeatureValues01, 0, a.FeatureValues01.Length);
        Array.Clear(a.FeatureValues02, 0, a.FeatureValues02.Length);
        Array.Clear(a.FeatureValues03, 0, a.FeatureValues03.Length);
        Array.Clear(a.FeatureValues04, 0, a.FeatureValues04.Length);
        Array.Clear(a.FeatureValues05, 0, a.FeatureValues05.Length);
        Array.Clear(a.FeatureValues06, 0, a.FeatureValues06.Length);
        Array.Clear(a.FeatureValues07, 0, a.FeatureValues07.Length);
        Array.Clear(a.FeatureValues08, 0, a.FeatureValues08.Length);
        Array.Clear(a.FeatureValues09, 0, a.FeatureValues09.Length);
        Array.Clear(a.FeatureValues10, 0, a.FeatureValues10.Length);
        Array.Clear(a.FeatureValues11, 0, a.FeatureValues11.Length);
        Array.Clear(a.FeatureValues12, 0, a.FeatureValues12.Length);
        Array.Clear(a.FeatureValues13, 0, a.FeatureValues13.Length);
        Array.Clear(a.FeatureValues14, 0, a.FeatureValues14.Length);
    }

    /// <summary>
    /// Buffers only grow: each capacity field records its group's current length and arrays are
    /// replaced only when a larger count arrives, so one ObjectFeatures can serve calls of mixed
    /// sizes. PrimaryIndex tracks the per-grid pair 15/16, TertiaryIndex the a-side 08-14 and
    /// SecondaryIndex the b-side 01-07.
    /// </summary>
    static void GrowToBoth(int a, int b, ObjectFeatures c)
    {
        if (maxGrids > c.PrimaryIndex)
        {
            c.PrimaryIndex = maxGrids;
            c.FeatureValues15 = new double[maxGrids];
            c.FeatureValues16 = new double[maxGrids];
        }

        if (a > c.TertiaryIndex)
        {
            c.TertiaryIndex = a;
            c.FeatureValues09 = new double[a];
            c.FeatureValues10 = new double[a];
            c.FeatureValues08 = new double[a];
            c.FeatureValues11 = new double[a];
            c.FeatureValues12 = new double[a];
            c.FeatureValues13 = new double[a];
            c.FeatureValues14 = new double[a];
        }

        if (b > c.SecondaryIndex)
        {
            c.SecondaryIndex = b;
            c.FeatureValues01 = new double[b];
            c.FeatureValues02 = new double[b];
            c.FeatureValues03 = new double[b];
            c.FeatureValues04 = new double[b];
            c.FeatureValues05 = new double[b];
            c.FeatureValues06 = new double[b];
            c.FeatureValues07 = new double[b];
        }
    }

    /// <summary>
    /// Writes three converted color channels and three HSV values only for samples that are valid
    /// and heavier than 1e-6, leaving zeros for the rest, while every sample's weight is copied
    /// regardless, each at the sample's own index.
    /// </summary>
    static void FillToSlide(ObjectIndex a, ObjectIndex b, ObjectFeatures c)
    {
        for (int i = 0; i < b.Samples.Count; i++)
        {
            ClusterSummary c2 = b.Samples[i];

            if (c2.IsValid && c2.Weight > 1e-6)
            {
                ColorConverter.IntFromRGB(c2.Red, c2.Green, c2.Blue, ref c.FeatureValues01[i], ref c.FeatureValues02[i], ref c.FeatureValues03[i]);
                ColorConverter.RGBToHSVBytesFromInt((byte)c2.Red, (byte)c2.Green, (byte)c2.Blue, out c.FeatureValues04[i], out c.FeatureValues05[i], out c.FeatureValues06[i]);
            }

            c.FeatureValues07[i] = c2.Weight;
        }

        for (int i = 0; i < a.Samples.Count; i++)
        {
            ClusterSummary c2 = a.Samples[i];

            if (c2.IsValid && c2.Weight > 1e-6)
            {
                ColorConverter.IntFromRGB(c2.Red, c2.Green, c2.Blue, ref c.FeatureValues08[i], ref c.FeatureValues09[i], ref c.FeatureValues10[i]);
                ColorConverter.RGBToHSVBytesFromInt((byte)c2.Red, (byte)c2.Green, (byte)c2.Blue, out c.FeatureValues11[i], out c.FeatureValues12[i], out c.FeatureValues13[i]);
            }

            c.FeatureValues14[i] = c2.Weight;
        }
    }

    /// <summary>
    /// Starts from Defaults.Instance.MaxDistance, so the result never exceeds it and is returned
    /// unchanged when no cluster qualifies. Each cluster is cast to CandidateHolder through object,
    /// which throws for any other type; null indexes and indexes of a different type are skipped.
    /// </summary>
    public double ComputeMinDistance(ObjectIndex a, List<Cluster> d, ObjectFeatures c, ComputeContext gcoInst)
    {
        double min = Defaults.Instance.MaxDistance;

        foreach (Cluster e2 in d)
        {
            ObjectIndex b = ((CandidateHolder)(object)e2).Index;
            if (b != null && a.IsSameType(b))
            {
                min = Math.Min(min, ComputeDistance(a, b, c, gcoInst));
            }
        }

        return min;
    }

    /// <summary>
    /// Pass/fail check on grids 2 and 3: for each grid it finds the a/b sample pair whose channels
    /// 2 and 3 are closest, then requires both closest distances to be at most 14 and the channel-1
    /// step from the grid-2 pick to the grid-3 pick to run the same way in a and b.
    /// </summary>
    double CalcCostMaxCudaRGBDWithoutDepth(ObjectIndex a, ObjectIndex b, ObjectFeatures c, ComputeContext g)
    {
        double badness = Defaults.Instance.MaxDistance * Defaults.Instance.PenaltyFactor;
        int[] fill = new[]
        {
            2, 3
        };
        // Start above the limit of 14, so a grid where either side has no sample keeps 1000 and
        // fails the test below.
        double[] distance = new double[]
        {
            1000, 1000
        };
        int[] ibest = new int[2];
        int[] jbest = new int[2];

        double maxBestMaxCenterDistance = 14;
        double maxBestCenterDistance = 14;

        double[,] centerDist = new double[a.Samples.Count, b.Samples.Count];
        for (int i = 0; i < a.Samples.Count; i++)
        {
            double r1 = c.FeatureValues09[i];
            double g1 = c.FeatureValues10[i];
            for (int j = 0; j < b.Samples.Count; j++)
            {
                double r2 = c.FeatureValues02[j];
                double g2 = c.FeatureValues03[j];
                double value = ComputeEuclideanDistance(r2, g2, r1, g1);
                centerDist[i, j] = value;
            }
        }

        for (int gridIndex = 0; gridIndex < fill.Length; gridIndex++)
        {
            int dpGridIndex = fill[gridIndex];

            for (int i = 0; i < a.Samples.Count; i++)
            {
                for (int j = 0; j < b.Samples.Count; j++)
                {
                    if (a.Samples[i].GridIndex == dpGridIndex && b.Samples[j].GridIndex == dpGridIndex)
                    {
                        if (centerDist[i, j] < distance[gridIndex])
                        {
                            distance[gridIndex] = centerDist[i, j];
                            ibest[gridIndex] = i;
                            jbest[gridIndex] = j;
                        }
                    }
                }
            }
        }

        if (distance[0] > maxBestMaxCenterDistance || distance[1] > maxBestCenterDistance)
        {
            return badness;
        }

        double r1grid0 = c.FeatureValues08[ibest[0]];
        double r1grid1 = c.FeatureValues08[ibest[1]];
        double r2grid0 = c.FeatureValues01[jbest[0]];
        double r2grid1 = c.FeatureValues01[jbest[1]];

        // For example d1 = 5 and d2 = -3 give -15 and the penalty; if either step is zero the
        // product is 0 and the check passes.
        double d1 = r1grid0 - r1grid1;
        double d2 = r2grid0 - r2grid1;

        if (d1 * d2 < 0)
        {
            return badness;
        }

        return 0;
    }

    /// <summary>
    /// Every counted b sample must find an a sample in its grid whose color agrees with it and
    /// deviates from its own side's mean the same way; any b sample without such a match returns
    /// goodness at once. Returns badness when either side has no counted sample, and 0 when all
    /// match.
    /// </summary>
    double CalcCostMaxCudaRGBDUsingDepth(ObjectIndex a, ObjectIndex b, ObjectFeatures c, ComputeContext gcoInst)
    {
        _distX4 = 10;
        _colorDiffMultUsingDepth = 16;
        Color gray = Color.FromArgb(255, 153, 153, 153);
        gray.GetHue();
        gray.GetSaturation();
        gray.GetBrightness();
        double badness = Defaults.Instance.EmptyCost;
        double goodness = Defaults.Instance.MaxDistance * Defaults.Instance.PenaltyFactor;
        // Per-grid weight thresholds indexed by GridIndex, so every sample's grid must be below
        // maxGrids.
        double[] maxInvDepth = new double[maxGrids];
        double[] maxDepth = new double[maxGrids];
        List<int> indexInGroup = new List<int>();
        List<int> indexInGrid = new List<int>();

        for (int i = 0; i < maxGrids; i++)
        {
            maxInvDepth[i] = DOUBLE_EPSILON;
            maxDepth[i] = DOUBLE_EPSILON;
        }

        // Builds a running maximum of weight per grid, since the check here is weight >= current
        // maximum; grid-0 and invalid samples are skipped.
        foreach (ClusterSummary c2 in b.Samples)
        {
            int i = c2.GridIndex;
            if (IsPointFirstMassValid(c2, c2.Weight, maxDepth[i]))
            {
                maxDepth[i] = c2.Weight;
            }
        }

        foreach (ClusterSummary c2 in a.Samples)
        {
            int i = c2.GridIndex;
            if (IsPointFirstMassValid(c2, c2.Weight, maxInvDepth[i]))
            {
                maxInvDepth[i] = c2.Weight;
            }
        }

        // Turns each maximum into a threshold: a largest weight of 40 with _ValDiff 0.25 lets
        // samples of weight 10 or more count.
        for (int i = 0; i < maxGrids; i++)
        {
            maxInvDepth[i] *= _ValDiff;
            maxDepth[i] *= _ValDiff;
        }

        // Means of the three channels over each side's counted samples, the *2 sums for b and the
        // others for a, used below as reference points.
        double r2sum = 0;
        double g2sum = 0;
        double b2sum = 0;
        double r2sum2 = 0;
        double g2sum2 = 0;
        double b2sum2 = 0;
        int count2 = 0;

        for (int i = 0; i < b.Samples.Count; i++)
        {
            ClusterSummary c2 = b.Samples[i];

            if (IsPointFirstMassValid(c2, c2.Weight, maxDepth[c2.GridIndex]))
            {
                r2sum2 += c.FeatureValues01[i];
                g2sum2 += c.FeatureValues02[i];
                b2sum2 += c.FeatureValues03[i];
                count2++;
            }
        }

        if (count2 == 0)
        {
            return badness;
        }

        r2sum2 /= count2;
        g2sum2 /= count2;
        b2sum2 /= count2;
        count2 = 0;

        for (int i = 0; i < a.Samples.Count; i++)
        {
            ClusterSummary c2 = a.Samples[i];

            if (IsPointFirstMassValid(c2, c2.Weight, maxInvDepth[c2.GridIndex]))
            {
                r2sum += c.FeatureValues08[i];
                g2sum += c.FeatureValues09[i];
                b2sum += c.FeatureValues10[i];
                count2++;
            }
        }

        if (count2 == 0)
        {
            return badness;
        }

        r2sum /= count2;
        g2sum /= count2;
        b2sum /= count2;

        for (int i = 0; i < b.Samples.Count; i++)
        {
            ClusterSummary c2 = b.Samples[i];
            int grid = c2.GridIndex;

            if (IsPointFirstMassValid(c2, c2.Weight, maxDepth[grid]))
            {
                double r2 = c.FeatureValues01[i];
                double g2 = c.FeatureValues02[i];
                double b22 = c.FeatureValues03[i];
                double h2 = c.FeatureValues04[i];
                double s2 = c.FeatureValues05[i];
                double v2 = c.FeatureValues06[i];
                bool ok = true;

                // Only the first matching a sample is taken, because ok turns false and the test
                // then short-circuits for the remaining j, so each b sample adds at most one pair
                // to the lists.
                for (int j = 0; j < a.Samples.Count; j++)
                {
                    ClusterSummary c1 = a.Samples[j];
                    if (ok && c1.GridIndex == grid && c1.Weight >= maxInvDepth[grid] && c1.IsValid)
                    {
                        double r1 = c.FeatureValues08[j];
                        double g1 = c.FeatureValues09[j];
                        double b1 = c.FeatureValues10[j];
                        double h1 = c.FeatureValues11[j];
                        double s1 = c.FeatureValues12[j];
                        double v1 = c.FeatureValues13[j];

                        bool rF1 = Math.Abs(r1 - r2sum) < _distX4;
                        bool gF1 = Math.Abs(g1 - g2sum) < _distX4;
                        bool bF1 = Math.Abs(b1 - b2sum) < _distX4;
                        bool rF2 = Math.Abs(r2 - r2sum2) < _distX4;
                        bool gF2 = Math.Abs(g2 - g2sum2) < _distX4;
                        bool bF2 = Math.Abs(b22 - b2sum2) < _distX4;

                        // The channel-1 tolerance widens with the a sample's LumaFast: a luma of
                        // 0.5 gives a limit of 16 * 1.5 = 24.
                        bool bothAreSimilar = Math.Abs(r2 - r1) < _colorDiffMultUsingDepth * (1 + LumaFast(g1, b1));

                        bool hsvAreSimilarToBackground = ColorRanges.DoubleRectHSVDiffUsingDepth(h1, s1, v1, h2, s2, v2);

                        if (hsvAreSimilarToBackground && bothAreSimilar)
                        {
                            // Per channel: pass if both samples lie within _distX4 of their own
                            // side's mean, or if the b sample lies outside and both deviate to the
                            // same side (product >= 0); a b sample near its mean paired with an a
                            // sample far from its mean fails.
                            if ((rF1 && rF2) || (!rF2 && (r1 - r2sum) * (r2 - r2sum2) >= 0))
                            {
                                if ((gF1 && gF2) || (!gF2 && (g1 - g2sum) * (g2 - g2sum2) >= 0))
                                {
                                    if ((bF1 && bF2) || (!bF2 && (b1 - b2sum) * (b22 - b2sum2) >= 0))
                                    {
                                        ok = false;
                                        indexInGrid.Add(j);
                                        indexInGroup.Add(i);
                                    }
                                }
                            }
                        }
                    }
                }

                if (ok)
                {
                    return goodness;
                }
            }
        }

        // Exactly two matched pairs get an extra channel-1 consistency check, with the two a
        // indices passed first and the two b indices after; any other number of pairs gives 0.
        if (indexInGrid.Count == 2 && !TwoPointsPassMyChecks(c, indexInGrid[0], indexInGrid[1], indexInGroup[0], indexInGroup[1]))
        {
            return goodness;
        }

        return 0;
    }

    /// <summary>
    /// Compares the channel-1 step between a samples i and j with the step between b samples k and
    /// l. When the b step exceeds 2 in size, their ratio must lie strictly between 0.4 and 1.5, so
    /// opposite directions fail; steps 6 and 5 give 1.2 and pass. Otherwise the a step itself must
    /// be within 2.
    /// </summary>
    bool TwoPointsPassMyChecks(ObjectFeatures a, int i, int j, int k, int l)
    {
        double maxCos001 = 2;
        double deltaR1Rat001Min = 0.4;
        double deltaR1Rat001Max = 1.5;
        double deltaR2Min = 2;
        bool ok = true;

        double deltaR1IJ = a.FeatureValues08[i] - a.FeatureValues08[j];
        double deltaR2KL = a.FeatureValues01[k] - a.FeatureValues01[l];
        double deltaR1Rat001 = 0;

        if (Math.Abs(deltaR2KL) > maxCos001)
        {
            deltaR1Rat001 = deltaR1IJ / deltaR2KL;

            if (deltaR1Rat001 > deltaR1Rat001Min && deltaR1Rat001 < deltaR1Rat001Max)
            {
                ok = true;
            }
            else
            {
                ok = false;
            }
        }
        else
        {
            if (Math.Abs(deltaR1IJ) <= deltaR2Min)
            {
                ok = true;
            }
            else
            {
                ok = false;
            }
        }

        return ok;
    }

    /// <summary>
    /// Angle in radians, from 0 to π, between the three-channel difference vectors j - i on the a
    /// side and l - k on the b side; if either vector has zero length the division gives NaN, and
    /// so does the result.
    /// </summary>
    double CalcAngle(ObjectFeatures a, int i, int j, int k, int l)
    {
        double deltaX1 = a.FeatureValues08[j] - a.FeatureValues08[i];
        double deltaY1 = a.FeatureValues09[j] - a.FeatureValues09[i];
        double deltaZ1 = a.FeatureValues10[j] - a.FeatureValues10[i];
        double deltaX2 = a.FeatureValues01[l] - a.FeatureValues01[k];
        double deltaY2 = a.FeatureValues02[l] - a.FeatureValues02[k];
        double deltaZ2 = a.FeatureValues03[l] - a.FeatureValues03[k];

        double dotProduct = deltaX1 * deltaX2 + deltaY1 * deltaY2 + deltaZ1 * deltaZ2;
        double magnitudeProduct = Math.Sqrt(deltaX1 * deltaX1 + deltaY1 * deltaY1 + deltaZ1 * deltaZ1) *
                                  Math.Sqrt(deltaX2 * deltaX2 + deltaY2 * deltaY2 + deltaZ2 * deltaZ2);
        return Math.Acos(dotProduct / magnitudeProduct);
    }

    /// <summary>
    /// Greedy weight matching per grid: each counted a sample sends its weight to same-grid b
    /// samples from cheapest ComputeEdgeCost upward, using up b weight in place, so earlier a
    /// samples get first pick. Matched weight costs its edge cost and leftover weight on either
    /// side costs _MinRgbAndDepthDiff per unit; the result is the largest slope-scaled average cost
    /// over grids 1 and up, divided by _HSVDiff.
    /// </summary>
    double CalcCostMaxCudaRGBDWithoutDepth2(ObjectIndex a, ObjectIndex b, ObjectFeatures c, ComputeContext gcoInst)
    {
        double freeMult = 1.0;
        double groupMult = 1.0;
        double tmeMult = 1.0;
        SortedList<double, int> dist = new SortedList<double, int>(Math.Max(a.Samples.Count, b.Samples.Count), Comparer<double>.Create((x, y) => x < y ? -1 : 1));

        for (int i = 0; i < a.Samples.Count; i++)
        {
            ClusterSummary c2 = a.Samples[i];
            int grid = c2.GridIndex;

            if (IsPointFirstMassValid(c2, c.FeatureValues14[i]))
            {
                double colorR1 = c.FeatureValues08[i];
                double colorG1 = c.FeatureValues09[i];
                double colorB1 = c.FeatureValues10[i];
                dist.Clear();

                for (int j = 0; j < b.Samples.Count; j++)
                {
                    ClusterSummary c3 = b.Samples[j];
                    if (c2.GridIndex == c3.GridIndex && IsPointFirstMassValid(c3, c.FeatureValues07[j]))
                    {
                        double r = c.FeatureValues01[j];
                        double g = c.FeatureValues02[j];
                        double bl = c.FeatureValues03[j];
                        double colorAdd = ComputeEdgeCost(r, g, bl, colorR1, colorG1, colorB1);
                        // The comparer never reports two keys as equal, so candidates in the
                        // same grid with exactly equal edge cost are all kept, in index order.
                        dist.Add(colorAdd, j);
                    }
                }

                // Example: an a weight of 5 with candidates of cost 1 (weight 3) and cost 4
                // (weight 4) moves 3 then 2, adding 3 + 8 = 11 cost and 5 mass; the loop stops
                // once a's remaining weight is no more than DOUBLE_EPSILON.
                for (int j = 0; c.FeatureValues14[i] > DOUBLE_EPSILON && j < dist.Count; j++)
                {
                    int iSecondGrid = dist.Values[j];
                    double distAdd = dist.Keys[j];
                    double subtract = Math.Min(c.FeatureValues14[i], c.FeatureValues07[iSecondGrid]);
                    c.FeatureValues14[i] -= subtract;
                    c.FeatureValues07[iSecondGrid] -= subtract;
                    c.FeatureValues15[grid] += distAdd * subtract * freeMult;
                    c.FeatureValues16[grid] += subtract;
                }

                // Whatever could not be matched, including the whole weight of a sample with no
                // candidates, is charged at the fixed rate.
                double unmatched = c.FeatureValues14[i];
                c.FeatureValues15[grid] += _MinRgbAndDepthDiff * unmatched * groupMult;
                c.FeatureValues16[grid] += unmatched;
            }
        }

        // b weight not consumed by any a sample is charged the same way, but only if it is still
        // at least DOUBLE_EPSILON.
        for (int i = 0; i < b.Samples.Count; i++)
        {
            double unmatched = c.FeatureValues07[i];
            int grid = b.Samples[i].GridIndex;

            if (IsPointFirstMassValid(b.Samples[i], unmatched))
            {
                c.FeatureValues15[grid] += _MinRgbAndDepthDiff * unmatched * tmeMult;
                c.FeatureValues16[grid] += unmatched;
            }
        }

        double maxValue = 0;

        // Grid 0 is skipped, as IsPointFirstMassValid never counts grid-0 samples. A grid with
        // mass gives its average cost times GetSlope, an empty one GetFallbackValue; since
        // maxValue starts at 0, negative values never win and maxGrids of 1 or less gives 0.
        for (int i = 0; i < maxGrids; i++)
        {
            if (i != 0)
            {
                if (c.FeatureValues16[i] > DOUBLE_EPSILON)
                {
                    double v1 = GetSlope(i);
                    double v2 = c.FeatureValues15[i] * v1 / c.FeatureValues16[i];
                    maxValue = Math.Max(maxValue, v2);
                }
                else
                {
                    double v2 = GetFallbackValue(i);
                    maxValue = Math.Max(maxValue, v2);
                }
            }
        }

        return maxValue / _HSVDiff;
    }

    /// <summary>
    /// Sum of squares of the two inputs scaled by the cached reciprocals, so it is never negative;
    /// 3 and 4 with both minimums 1 give 25.
    /// </summary>
    static double LumaFast(double r, double g)
    {
        double rn = r * _oneOverMinColorDiff;
        double gn = g * _oneOverMinDepthDiff;
        double rn2 = rn * rn;
        gn *= gn;
        return rn2 + gn;
    }

    /// <summary>
    /// The second parameter is the weight being tested and min its threshold, defaulting to
    /// DOUBLE_EPSILON; grid-0 samples never pass.
    /// </summary>
    static bool IsPointFirstMassValid(ClusterSummary point, double maxInvDepth, double min = DOUBLE_EPSILON)
    {
        return point.GridIndex != 0 && point.IsValid && maxInvDepth >= min;
    }

    /// <summary>
    /// Weighted channel 2/3 distance plus channel-1 difference, scaled by 1 + _colorDiffMultMax /
    /// (1 + mean luma), so the factor peaks at 1 + _colorDiffMultMax for two samples of luma 0 and
    /// falls toward 1 as luma rises. With both weights 1, channels (12,0,0) and (10,3,4) give 5 + 2
    /// = 7; if the mean luma is 1 and _colorDiffMultMax is 2, the result is 14.
    /// </summary>
    public static double ComputeEdgeCost(double r1, double g1, double b1, double r2, double g2, double b2)
    {
        double luma1 = LumaFast(g2, b2);
        double luma2 = LumaFast(g1, b1);
        double colorLumaCounted = _colorWeight * Math.Sqrt((g2 - g1) * (g2 - g1) + (b2 - b1) * (b2 - b1));
        double colorLuma = _lightWeight * Math.Abs(r2 - r1);
        double diff = (colorLumaCounted + colorLuma) * (1 + _colorDiffMultMax / (1 + (luma1 + luma2) / 2));
        return diff;
    }

    /// <summary>
    /// Plain two-dimensional distance; swapping the points gives the same result.
    /// </summary>
    public static double ComputeEuclideanDistance(double r1, double g1, double r2, double g2)
    {
        return Math.Sqrt((r2 - r1) * (r2 - r1) + (g2 - g1) * (g2 - g1));
    }
}
