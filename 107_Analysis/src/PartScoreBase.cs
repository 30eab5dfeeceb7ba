/*
 * Scores how far apart two indexed objects are by comparing the colors of their parts, cluster by
 * cluster; a lower cost means a closer match. ComputeCost is the entry point: it sizes and zeroes
 * a caller-supplied FeatureVectors buffer, then converts each part's mean color into Lab and HSV
 * values in that buffer, keeping the first object's parts and the second object's parts in
 * separate arrays. When the second object is flagged, a rule-based check returns 0, a penalty or
 * an incompatible cost. Otherwise part densities are moved greedily between parts of the same
 * cluster, and the result is a weighted distance per cluster. The scales and the cluster count are
 * static, so every subclass instance shares them, and InitializeScales changes them for all
 * instances.
 */
using Analysis.Bricks;
using System;
using System.Collections.Generic;
public abstract class PartScoreBase
{
    /// <summary>
    /// Smallest density that still counts as mass: parts below it are ignored, and it is the
    /// starting value of each per-cluster threshold in ComputeColorCost.
    /// </summary>
    private const double Epsilon = 0.0001;
    private static double _minColorA;
    private static double _minColorB;
    private static double _minColorDistance;
    private static double _maxColorDistance;
    private static double _contrastGradient;
    private static double _colorWeight;
    private static double _lightWeight;
    private static double _noEquivalence;
    private static double _minPartCompareRatio;
    private static double _normConstant;
    /// <summary>
    /// Reciprocals of MinColorA and MinColorB are computed once in InitializeScales, so
    /// NormalizedChroma can multiply instead of divide.
    /// </summary>
    private static double _inverseColorA;
    private static double _inverseColorB;
    /// <summary>
    /// Largest cluster count passed to any subclass constructor; it sizes every per-cluster array,
    /// and it never shrinks.
    /// </summary>
    private static int _clusterCount;
    /// <summary>
    /// Per-cluster multiplier applied to a cluster's average transport distance; cluster 0 is never
    /// queried.
    /// </summary>
    protected abstract double GetWeight(int clusterId);
    /// <summary>
    /// Cost used for a cluster that received no mass in the transport step; cluster 0 is never
    /// queried.
    /// </summary>
    protected abstract double GetFallbackWeight(int clusterId);
    /// <summary>
    /// Replaces the shared scales for every instance at once and recomputes the two inverses.
    /// ComputeColorCost later overwrites _minColorDistance and _maxColorDistance with 10 and 18.
    /// </summary>
    public static void InitializeScales(IndexComparisonParams parameters)
    {
        _minColorA = parameters.MinColorA;
        _minColorB = parameters.MinColorB;
        _minColorDistance = parameters.MinColorDistance;
        _maxColorDistance = parameters.MaxColorDistance;
        _contrastGradient = parameters.ContrastGradient;
        _colorWeight = parameters.ColorWeight;
        _lightWeight = parameters.LightWeight;
        _noEquivalence = parameters.NoEquivalence;
        _minPartCompareRatio = parameters.MinPartCompareRatio;
        _normConstant = parameters.NormConstant;
        _inverseColorA = 1d / _minColorA;
        _inverseColorB = 1d / _minColorB;
    }
    /// <summary>
    /// Starts the count at -1, so the first instance constructed sets it, and loads the default
    /// parameters before any scoring.
    /// </summary>
    static PartScoreBase()
    {
        _clusterCount = -1;
        InitializeScales(new IndexComparisonParams());
    }
    /// <summary>
    /// Keeps the maximum of all counts seen, so the shared buffers are large enough for every
    /// subclass constructed so far.
    /// </summary>
    protected PartScoreBase(int clusterCount)
    {
        if (clusterCount > _clusterCount)
            _clusterCount = clusterCount;
    }
    public double ComputeCost(ObjectIndex first, ObjectIndex second, FeatureVectors features, ComparisonOptions options)
    {
        int firstCount = first.Parts.Count;
        int secondCount = second.Parts.Count;
        // An object with no parts cannot be compared, so a fixed large cost is returned before any
        // buffer work.
        if (firstCount == 0 || secondCount == 0)
            return 100500;
        // Buffers are only ever grown, then zeroed, so parts that FillFeatures skips read as 0 and
        // nothing carries over from the previous comparison.
        EnsureCapacity(firstCount, secondCount, features);
        ClearFeatures(features);
        if (second.IsFlagged)
        {
            ObjectIndex copy = (ObjectIndex)second.Clone();
            FillFeatures(first, copy, features);
            return ComputeFlaggedCost(first, copy, features, options);
        }
        else
        {
            FillFeatures(first, second, features);
            return ComputeTransportCost(first, second, features, options);
        }
    }
    /// <summary>
    /// Zeroes each array over its full allocated length, which may be longer than the current part
    /// counts.
    /// </summary>
    private static void ClearFeatures(FeatureVectors features)
    {
        Array.Clear(features.Brightness, 0, features.Brightness.Length);
        Array.Clear(features.Gradient, 0, features.Gradient.Length);
        Array.Clear(features.ColorHistogram, 0, features.ColorHistogram.Length);
        Array.Clear(features.EdgeHistogram, 0, features.EdgeHistogram.Length);
        Array.Clear(features.TextureFeatures, 0, features.TextureFeatures.Length);
        Array.Clear(features.Mean, 0, features.Mean.Length);
        Array.Clear(features.Variance, 0, features.Variance.Length);
        Array.Clear(features.Skewness, 0, features.Skewness.Length);
        Array.Clear(features.Kurtosis, 0, features.Kurtosis.Length);
        Array.Clear(features.Energy, 0, features.Energy.Length);
        Array.Clear(features.Entropy, 0, features.Entropy.Length);
        Array.Clear(features.Contrast, 0, features.Contrast.Length);
        Array.Clear(features.Correlation, 0, features.Correlation.Length);
        Array.Clear(features.Homogeneity, 0, features.Homogeneity.Length);
        Array.Clear(features.Hue, 0, features.Hue.Length);
        Array.Clear(features.Saturation, 0, features.Saturation.Length);
    }
    /// <summary>
    /// Each group of arrays has its own recorded size: ClassIndex for per-cluster totals, SideIndex
    /// for the first object, PartIndex for the second. A group is reallocated only when the new
    /// count exceeds its recorded size.
    /// </summary>
    private static void EnsureCapacity(int firstCount, int secondCount, FeatureVectors features)
    {
        if (_clusterCount > features.ClassIndex)
        {
            features.ClassIndex = _clusterCount;
            features.Brightness = new double[_clusterCount];
            features.Gradient = new double[_clusterCount];
        }
        if (firstCount > features.SideIndex)
        {
            features.SideIndex = firstCount;
            features.Entropy = new double[firstCount];
            features.Contrast = new double[firstCount];
            features.Energy = new double[firstCount];
            features.Correlation = new double[firstCount];
            features.Homogeneity = new double[firstCount];
            features.Hue = new double[firstCount];
            features.Saturation = new double[firstCount];
        }
        if (secondCount > features.PartIndex)
        {
            features.PartIndex = secondCount;
            features.ColorHistogram = new double[secondCount];
            features.EdgeHistogram = new double[secondCount];
            features.TextureFeatures = new double[secondCount];
            features.Mean = new double[secondCount];
            features.Variance = new double[secondCount];
            features.Skewness = new double[secondCount];
            features.Kurtosis = new double[secondCount];
        }
    }
    /// <summary>
    /// Writes each part's L, a, b and H, S, V values plus its density. The second object's parts go
    /// into ColorHistogram/EdgeHistogram/TextureFeatures, Mean/Variance/Skewness and Kurtosis; the
    /// first object's parts go into Energy/Entropy/Contrast, Correlation/Homogeneity/Hue and
    /// Saturation.
    /// </summary>
    private static void FillFeatures(ObjectIndex first, ObjectIndex second, FeatureVectors features)
    {
        for (int i = 0; i < second.Parts.Count; i++)
        {
            ClusterStatistics cluster = second.Parts[i];
            // Inactive or near-empty parts keep zeroed colors, but their density is still recorded
            // below.
            if (cluster.IsActive && cluster.Density > 0.000001)
            {
                ColorConversion.RgbToLab(cluster.MeanRed, cluster.MeanGreen, cluster.MeanBlue, out features.ColorHistogram[i], out features.EdgeHistogram[i], out features.TextureFeatures[i]);
                ColorConverter.RgbToHsv((byte)cluster.MeanRed, (byte)cluster.MeanGreen, (byte)cluster.MeanBlue, out features.Mean[i], out features.Variance[i], out features.Skewness[i]);
            }
            // This density is the mass that ComputeTransportCost consumes in place.
            features.Kurtosis[i] = cluster.Density;
        }
        for (int i = 0; i < first.Parts.Count; i++)
        {
            ClusterStatistics cluster = first.Parts[i];
            if (cluster.IsActive && cluster.Density > 0.000001)
            {
                ColorConversion.RgbToLab(cluster.MeanRed, cluster.MeanGreen, cluster.MeanBlue, out features.Energy[i], out features.Entropy[i], out features.Contrast[i]);
                ColorConverter.RgbToHsv((byte)cluster.MeanRed, (byte)cluster.MeanGreen, (byte)cluster.MeanBlue, out features.Correlation[i], out features.Homogeneity[i], out features.Hue[i]);
            }
            features.Saturation[i] = cluster.Density;
        }
    }
    /// <summary>
    /// The target is always the first argument of ComputeCost, so whether the flagged path runs
    /// depends on each pattern. If no pattern qualifies, Constants.MaxDistance is returned.
    /// </summary>
    public double ComputeMinCost(ObjectIndex target, List<AbstractIndex> indexes, FeatureVectors features, ComparisonOptions options)
    {
        double minCost = Constants.MaxDistance;
        // Because foreach declares MacroscopIndex, each list element is cast to that type as the
        // loop reaches it.
        foreach (MacroscopIndex index in indexes)
        {
            ObjectIndex pattern = index.Pattern;
            if (pattern != null && target.IsSameKind(pattern))
            {
                minCost = Math.Min(minCost, ComputeCost(target, pattern, features, options));
            }
        }
        return minCost;
    }
    /// <summary>
    /// Requires both first-object parts to be gray, both pairs to order their lightness the same
    /// way, and the two lightness gaps to differ by under 35. Example: second L values 60 and 30
    /// give a gap of 30, and first L values 55 and 20 give 35; 35 lies in (-5, 65), and the
    /// per-part gaps 5 and 10 are under 40, so the result is true.
    /// </summary>
    private bool IsLightnessPairConsistent(FeatureVectors features, int secondIndex1, int secondIndex2, int firstIndex1, int firstIndex2)
    {
        if (AreFirstPartsGray(firstIndex1, firstIndex2, features))
        {
            double secondDelta = features.ColorHistogram[secondIndex1] - features.ColorHistogram[secondIndex2];
            double firstDelta = features.Energy[firstIndex1] - features.Energy[firstIndex2];
            double delta1 = features.ColorHistogram[secondIndex1] - features.Energy[firstIndex1];
            double delta2 = features.ColorHistogram[secondIndex2] - features.Energy[firstIndex2];
            // A zero gap on either side passes the sign test, because the product is then 0.
            if (secondDelta * firstDelta >= 0 && Math.Abs(firstDelta) > Math.Abs(secondDelta) - 35 && Math.Abs(firstDelta) < Math.Abs(secondDelta) + 35 && Math.Abs(delta1) < 40 && Math.Abs(delta2) < 40)
                return true;
            else
                return false;
        }
        else
            return false;
    }
    /// <summary>
    /// Both second-object parts must be gray, and their lightness must line up with the two
    /// first-object parts.
    /// </summary>
    private bool IsGrayPair(FeatureVectors features, int secondIndex1, int secondIndex2, int firstIndex1, int firstIndex2)
    {
        return IsGray(features.EdgeHistogram[secondIndex1], features.TextureFeatures[secondIndex1], features.EdgeHistogram[secondIndex2], features.TextureFeatures[secondIndex2]) && IsLightnessPairConsistent(features, secondIndex1, secondIndex2, firstIndex1, firstIndex2);
    }
    /// <summary>
    /// Reads the second-object arrays by part position, so it is only meaningful for the second
    /// object. An object with no cluster 2 or 3 parts counts as gray.
    /// </summary>
    private bool AreMainPartsGray(ObjectIndex index, FeatureVectors features)
    {
        bool gray = true;
        for (int i = 0; i < index.Parts.Count; i++)
        {
            if (index.Parts[i].ClusterId == 2 || index.Parts[i].ClusterId == 3)
            {
                // Passing the same a, b values twice checks a single part.
                if (!IsGray(features.EdgeHistogram[i], features.TextureFeatures[i], features.EdgeHistogram[i], features.TextureFeatures[i]))
                    gray = false;
            }
        }
        return gray;
    }
    private bool AreFirstPartsGray(int index1, int index2, FeatureVectors features)
    {
        return IsGray(features.Entropy[index1], features.Contrast[index1], features.Entropy[index2], features.Contrast[index2]);
    }
    /// <summary>
    /// Gray means all four a and b values are strictly within 10 of zero; for example, a = 9.9
    /// passes and a = 10 fails.
    /// </summary>
    private bool IsGray(double a1, double b1, double a2, double b2)
    {
        double limit = 10;
        if (Math.Abs(a1) < limit && Math.Abs(b1) < limit && Math.Abs(a2) < limit && Math.Abs(b2) < limit)
            return true;
        else
            return false;
    }
    /// <summary>
    /// Every pairing of a cluster-2 part with a cluster-3 part in the first object must be
    /// consistent with the given second-object pair. With no such pairing the result is true.
    /// </summary>
    private bool MatchesAllPairs(ObjectIndex first, ObjectIndex second, FeatureVectors features, int secondIndex1, int secondIndex2)
    {
        bool matches = true;
        for (int i = 0; i < first.Parts.Count; i++)
        {
            if (first.Parts[i].ClusterId == 2)
            {
                for (int j = 0; j < first.Parts.Count; j++)
                {
                    if (first.Parts[j].ClusterId == 3 && !IsGrayPair(features, secondIndex1, secondIndex2, i, j))
                        matches = false;
                }
            }
        }
        return matches;
    }
    /// <summary>
    /// Different class kinds are rejected at once. Car objects and objects whose main parts are not
    /// gray go to the color comparison. Otherwise the second object needs one cluster-2/cluster-3
    /// pair that every first-object pair agrees with.
    /// </summary>
    private double ComputeFlaggedCost(ObjectIndex first, ObjectIndex second, FeatureVectors features, ComparisonOptions options)
    {
        if (second.ClassKind != first.ClassKind)
            return Constants.IncompatibleCost;
        if (second.ClassKind == Gardalor.Analysis.PossibleClasses.Car || !AreMainPartsGray(second, features))
            return ComputeColorCost(first, second, features, options);
        double mismatchCost = Constants.MaxDistance * Constants.PenaltyFactor;
        bool matched = false;
        // If the second object lacks either a cluster-2 or a cluster-3 part, matched stays false
        // and the penalty is returned.
        for (int i = 0; i < second.Parts.Count; i++)
        {
            if (second.Parts[i].ClusterId == 2)
            {
                for (int j = 0; j < second.Parts.Count; j++)
                {
                    if (second.Parts[j].ClusterId == 3 && MatchesAllPairs(first, second, features, i, j))
                        matched = true;
                }
            }
        }
        if (matched)
            return 0;
        else
            return mismatchCost;
    }
    /// <summary>
    /// Returns 0 only when every significant part of the second object has a same-cluster
    /// first-object part with similar HSV, close lightness, and Lab deviations from the object mean
    /// on the same side. It returns the penalty when any such part has no match, and
    /// IncompatibleCost when either object has no significant part.
    /// </summary>
    private double ComputeColorCost(ObjectIndex first, ObjectIndex second, FeatureVectors features, ComparisonOptions options)
    {
        // These assignments persist in the shared static fields, so this method always works with
        // 10 and 18.
        _minColorDistance = 10;
        _maxColorDistance = 18;
        double incompatibleCost = Constants.IncompatibleCost;
        double mismatchCost = Constants.MaxDistance * Constants.PenaltyFactor;
        // Cluster ids index these arrays directly, so every part's ClusterId must be below
        // _clusterCount.
        double[] firstThresholds = new double[_clusterCount];
        double[] secondThresholds = new double[_clusterCount];
        for (int id = 0; id < _clusterCount; id++)
        {
            firstThresholds[id] = Epsilon;
            secondThresholds[id] = Epsilon;
        }
        List<int> secondMatches = new List<int>();
        List<int> firstMatches = new List<int>();
        // Raising the threshold to each usable density leaves the largest density per cluster, or
        // Epsilon if the cluster has no usable part.
        foreach (ClusterStatistics cluster in second.Parts)
        {
            int id = cluster.ClusterId;
            if (IsUsable(cluster, cluster.Density, secondThresholds[id]))
                secondThresholds[id] = cluster.Density;
        }
        foreach (ClusterStatistics cluster in first.Parts)
        {
            int id = cluster.ClusterId;
            if (IsUsable(cluster, cluster.Density, firstThresholds[id]))
                firstThresholds[id] = cluster.Density;
        }
        // This turns the maximum into a relative cutoff. Example: densities 0.4 and 0.1 in cluster
        // 2 with a ratio of 0.5 give 0.2, so only the 0.4 part is significant.
        for (int id = 0; id < _clusterCount; id++)
        {
            firstThresholds[id] *= _minPartCompareRatio;
            secondThresholds[id] *= _minPartCompareRatio;
        }
        double firstMeanL = 0;
        double firstMeanA = 0;
        double firstMeanB = 0;
        double secondMeanL = 0;
        double secondMeanA = 0;
        double secondMeanB = 0;
        int count = 0;
        for (int i = 0; i < second.Parts.Count; i++)
        {
            ClusterStatistics cluster = second.Parts[i];
            if (IsUsable(cluster, cluster.Density, secondThresholds[cluster.ClusterId]))
            {
                secondMeanL += features.ColorHistogram[i];
                secondMeanA += features.EdgeHistogram[i];
                secondMeanB += features.TextureFeatures[i];
                count++;
            }
        }
        // Means are taken only over significant parts, so deviations below are measured against
        // each object's own dominant colors.
        if (count == 0)
            return incompatibleCost;
        secondMeanL /= count;
        secondMeanA /= count;
        secondMeanB /= count;
        count = 0;
        for (int i = 0; i < first.Parts.Count; i++)
        {
            ClusterStatistics cluster = first.Parts[i];
            if (IsUsable(cluster, cluster.Density, firstThresholds[cluster.ClusterId]))
            {
                firstMeanL += features.Energy[i];
                firstMeanA += features.Entropy[i];
                firstMeanB += features.Contrast[i];
                count++;
            }
        }
        if (count == 0)
            return incompatibleCost;
        firstMeanL /= count;
        firstMeanA /= count;
        firstMeanB /= count;
        // Each significant second-object part needs a match. A first-object part can match several
        // second-object parts.
        for (int i = 0; i < second.Parts.Count; i++)
        {
            ClusterStatistics cluster = second.Parts[i];
            int id = cluster.ClusterId;
            if (IsUsable(cluster, cluster.Density, secondThresholds[id]))
            {
                double secondL = features.ColorHistogram[i];
                double secondA = features.EdgeHistogram[i];
                double secondB = features.TextureFeatures[i];
                double secondH = features.Mean[i];
                double secondS = features.Variance[i];
                double secondV = features.Skewness[i];
                bool unmatched = true;
                for (int j = 0; j < first.Parts.Count; j++)
                {
                    ClusterStatistics candidate = first.Parts[j];
                    // The first candidate that passes every test wins, and later candidates are
                    // skipped. The id check also excludes cluster 0, since the outer part passed
                    // IsUsable.
                    if (unmatched && candidate.ClusterId == id && candidate.Density >= firstThresholds[id] && candidate.IsActive)
                    {
                        double firstL = features.Energy[j];
                        double firstA = features.Entropy[j];
                        double firstB = features.Contrast[j];
                        double firstH = features.Correlation[j];
                        double firstS = features.Homogeneity[j];
                        double firstV = features.Hue[j];
                        bool firstLNearMean = Math.Abs(firstL - firstMeanL) < _minColorDistance;
                        bool firstANearMean = Math.Abs(firstA - firstMeanA) < _minColorDistance;
                        bool firstBNearMean = Math.Abs(firstB - firstMeanB) < _minColorDistance;
                        bool secondLNearMean = Math.Abs(secondL - secondMeanL) < _minColorDistance;
                        bool secondANearMean = Math.Abs(secondA - secondMeanA) < _minColorDistance;
                        bool secondBNearMean = Math.Abs(secondB - secondMeanB) < _minColorDistance;
                        // The allowed lightness gap widens with the first part's chroma; with a
                        // NormalizedChroma of 2, it becomes 18 × 3 = 54.
                        bool lightnessClose = Math.Abs(secondL - firstL) < _maxColorDistance * (1 + NormalizedChroma(firstA, firstB));
                        if ((HsvComparer.IsSimilar(firstH, firstS, firstV, secondH, secondS, secondV) && lightnessClose))
                        {
                            // Each of L, a and b passes if both parts sit near their means, or if
                            // the second part is off its mean and both parts deviate in the same
                            // direction. Example: means 50 and 60, firstL 70 and secondL 75 give
                            // deviations +20 and +15, so it passes. A second part near its mean
                            // with a first part far from it fails.
                            if ((firstLNearMean && secondLNearMean) || (!secondLNearMean && (firstL - firstMeanL) * (secondL - secondMeanL) >= 0))
                            {
                                if ((firstANearMean && secondANearMean) || (!secondANearMean && (firstA - firstMeanA) * (secondA - secondMeanA) >= 0))
                                {
                                    if ((firstBNearMean && secondBNearMean) || (!secondBNearMean && (firstB - firstMeanB) * (secondB - secondMeanB) >= 0))
                                    {
                                        unmatched = false;
                                        firstMatches.Add(j);
                                        secondMatches.Add(i);
                                    }
                                }
                            }
                        }
                    }
                }
                if (unmatched)
                    return mismatchCost;
            }
        }
        // With exactly two matches, their lightness ordering and spread must also agree.
        if (firstMatches.Count == 2 && !IsLightnessRatioConsistent(features, firstMatches[0], firstMatches[1], secondMatches[0], secondMatches[1]))
            return mismatchCost;
        return 0;
    }
    /// <summary>
    /// When the second object's gap exceeds 2, the first object's gap must be between 0.4 and 1.5
    /// times it; otherwise the first gap must itself be at most 2. Example: second L values 60 and
    /// 40 with first L values 55 and 40 give 15/20 = 0.75, which is consistent. A reversed order
    /// gives a negative ratio and fails.
    /// </summary>
    private bool IsLightnessRatioConsistent(FeatureVectors features, int firstIndex1, int firstIndex2, int secondIndex1, int secondIndex2)
    {
        double minDelta = 2;
        double minRatio = 0.4;
        double maxRatio = 1.5;
        double maxDifference = 2;
        bool consistent = true;
        double firstDelta = features.Energy[firstIndex1] - features.Energy[firstIndex2];
        double secondDelta = features.ColorHistogram[secondIndex1] - features.ColorHistogram[secondIndex2];
        double ratio = 0;
        if (Math.Abs(secondDelta) > minDelta)
        {
            ratio = firstDelta / secondDelta;
            if (ratio > minRatio && ratio < maxRatio)
                consistent = true;
            else
                consistent = false;
        }
        else if (Math.Abs(firstDelta) <= maxDifference)
            consistent = true;
        else
            consistent = false;
        return consistent;
    }
    private double ComputeTransportCost(ObjectIndex first, ObjectIndex second, FeatureVectors features, ComparisonOptions options)
    {
        // These scales are fixed at 1 here, so they leave every term unchanged.
        double matchedScale = 1;
        double unmatchedFirstScale = 1;
        double unmatchedSecondScale = 1;
        // The comparer sorts ascending by distance, so the nearest candidate is used first.
        SortedList<double, int> candidates = new SortedList<double, int>(Math.Max(first.Parts.Count, second.Parts.Count), Comparer<double>.Create((x, y) => x.CompareTo(y) < 0 ? -1 : 1));
        for (int i = 0; i < first.Parts.Count; i++)
        {
            ClusterStatistics cluster = first.Parts[i];
            int clusterId = cluster.ClusterId;
            // Saturation[i] is the first part's remaining density, and Kurtosis[j] is the second
            // part's; both are reduced in place as mass moves.
            if (IsUsable(cluster, features.Saturation[i]))
            {
                double l = features.Energy[i];
                double a = features.Entropy[i];
                double b = features.Contrast[i];
                candidates.Clear();
                for (int j = 0; j < second.Parts.Count; j++)
                {
                    ClusterStatistics candidate = second.Parts[j];
                    // Second-object parts already drained below Epsilon by earlier first-object
                    // parts are left out.
                    if (cluster.ClusterId == candidate.ClusterId && IsUsable(candidate, features.Kurtosis[j]))
                    {
                        double candidateL = features.ColorHistogram[j];
                        double candidateA = features.EdgeHistogram[j];
                        double candidateB = features.TextureFeatures[j];
                        double distance = ComputeWeightedDistance(candidateL, candidateA, candidateB, l, a, b);
                        // The comparer never reports two distances as equal, so candidates at
                        // exactly the same distance are all kept.
                        candidates.Add(distance, j);
                    }
                }
                int rank;
                // Mass moves until the first part is drained or the candidates run out. Example: a
                // mass of 0.5 with candidates at distance 3 (mass 0.2) and 7 (mass 0.4) adds 3×0.2
                // + 7×0.3 = 2.7 cost over 0.5 mass.
                for (rank = 0; features.Saturation[i] > Epsilon && rank < candidates.Count; rank++)
                {
                    int candidateIndex = candidates.Values[rank];
                    double candidateDistance = candidates.Keys[rank];
                    // Each step moves as much as both sides still hold, so at least one of them
                    // reaches zero.
                    double transferred = Math.Min(features.Saturation[i], features.Kurtosis[candidateIndex]);
                    features.Saturation[i] -= transferred;
                    features.Kurtosis[candidateIndex] -= transferred;
                    features.Brightness[clusterId] += candidateDistance * transferred * matchedScale;
                    features.Gradient[clusterId] += transferred;
                }
                // Mass with no same-cluster counterpart is charged at the flat _noEquivalence rate
                // per unit.
                double remaining = features.Saturation[i];
                features.Brightness[clusterId] += _noEquivalence * remaining * unmatchedFirstScale;
                features.Gradient[clusterId] += remaining;
            }
        }
        // Leftover mass on the second object is charged the same flat rate, so unmatched parts on
        // either side raise the cost.
        for (int j = 0; j < second.Parts.Count; j++)
        {
            double remaining = features.Kurtosis[j];
            int clusterId = second.Parts[j].ClusterId;
            if (IsUsable(second.Parts[j], remaining))
            {
                features.Brightness[clusterId] += _noEquivalence * remaining * unmatchedSecondScale;
                features.Gradient[clusterId] += remaining;
            }
        }
        // The result is the worst cluster, not a sum. Cost starts at 0, so negative cluster values
        // never count. Cluster 0 is skipped.
        double cost = 0;
        for (int id = 0; id < _clusterCount; id++)
        {
            if (id != 0)
            {
                if (features.Gradient[id] > Epsilon)
                {
                    double weight = GetWeight(id);
                    // Brightness over Gradient is the mass-weighted average distance of the
                    // cluster; for the example above, 2.7/0.5 = 5.4 before the weight is applied.
                    double weighted = features.Brightness[id] * weight / features.Gradient[id];
                    cost = Math.Max(cost, weighted);
                }
                else
                {
                    double weighted = GetFallbackWeight(id);
                    cost = Math.Max(cost, weighted);
                }
            }
        }
        return cost / _normConstant;
    }
    /// <summary>
    /// Sum of squared a and b, each scaled by its minimum; for example, a = 20 and b = 10 with
    /// minimums 20 and 10 give 1 + 1 = 2.
    /// </summary>
    private static double NormalizedChroma(double a, double b)
    {
        double scaledA = a * _inverseColorA;
        double scaledB = b * _inverseColorB;
        double squaredA = scaledA * scaledA;
        scaledB *= scaledB;
        return squaredA + scaledB;
    }
    /// <summary>
    /// Cluster 0 is never usable. The default threshold makes parts with almost no mass unusable as
    /// well.
    /// </summary>
    private static bool IsUsable(ClusterStatistics cluster, double weight, double threshold = Epsilon)
    {
        return cluster.ClusterId != 0 && cluster.IsActive && weight >= threshold;
    }
    /// <summary>
    /// The result is the weighted a/b distance plus the weighted lightness gap, multiplied by a
    /// factor that grows as the pair's mean chroma falls, up to 1 + _contrastGradient for two gray
    /// colors. Example: weights 1 and 0.5, an a/b gap of 5, an L gap of 10, mean chroma 1 and a
    /// gradient of 1 give (5 + 5) × 1.5 = 15. Swapping the two colors gives the same value.
    /// </summary>
    public static double ComputeWeightedDistance(double l1, double a1, double b1, double l2, double a2, double b2)
    {
        double chroma2 = NormalizedChroma(a2, b2);
        double chroma1 = NormalizedChroma(a1, b1);
        double colorDistance = _colorWeight * Math.Sqrt((a2 - a1) * (a2 - a1) + (b2 - b1) * (b2 - b1));
        double lightDistance = _lightWeight * Math.Abs(l2 - l1);
        return (colorDistance + lightDistance) * (1 + _contrastGradient / (1 + (chroma2 + chroma1) / 2));
    }
    /// <summary>
    /// Plain two-dimensional distance, the same formula ComputeWeightedDistance applies to the a
    /// and b pair before weighting.
    /// </summary>
    public static double ComputeEuclideanDistance(double x1, double y1, double x2, double y2)
    {
        return Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
    }
}
