/*
 * MacroscopIndex is an AbstractIndex plugin that holds colour clusters in a VideoObjectIndex and,
 * optionally, an ObjectIndex descriptor in Pattern. Serialize and TryDeserialize share one binary
 * layout: the cluster count and clusters, an int written as 0, IsPrimary, the descriptor length
 * and bytes, then the IsDrawn flag. The reader accepts buffers that end before any of the later
 * fields. FindMatches counts how many of the example indexes in the search parameters this index
 * matches, using descriptor distance when Pattern is present and colour comparison otherwise, and
 * reports the average distance per example through its ref argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Common;
using Gardalor;
using Gardalor.Analysis;

using Gardalor.Archiving.InteractiveSearch;

public class MacroscopIndex : AbstractIndex, IPlugin
{
    public System.Guid Id
    {
        get { return new Guid("2C7BA1AA-EAD5-4723-85DF-49B10A4B04CD"); }
    }

    public string Name
    {
        get { return "Macroscop Index v2"; }
    }

    public string Category
    {
        get { return "Macroscop"; }
    }

    public MacroscopIndex() 
        : this(false)
    {
    }

    public MacroscopIndex(bool isPrimary)
    {
        VideoIndex = new VideoObjectIndex();
        IsPrimary = isPrimary;
    }

    /// <summary>
    /// Replaced by TryDeserialize only when the buffer holds a positive cluster count.
    /// </summary>
    public VideoObjectIndex VideoIndex;

    private bool isPrimary;

    /// <summary>
    /// Null means there is no descriptor, and the comparison methods then fall back to colour
    /// clusters or return Constants.beforeInternalBigInitColor.
    /// </summary>
    public ObjectIndex Pattern;

    public bool IsPrimary
    {
        get { return isPrimary; }
        set { isPrimary = value; }
    }

    /// <summary>
    /// Reads VideoIndex.clusters each time, so it follows any replacement of VideoIndex.
    /// </summary>
    public List<ColorCluster> Clusters { get { return VideoIndex.clusters; } }

    /// <summary>
    /// Registers this type as an index format with the plugin host.
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        host.RegisterIndex(this.GetType());
    }

    /// <summary>
    /// Format identity compared in FindMatches to reject search parameters meant for another index
    /// format.
    /// </summary>
    public override Guid GetFormatId()
    {
        return new Guid("AAEFB04F-D85A-4A5F-9F28-78CE494BEDCF");
    }

    public override bool IsEmpty()
    {
        return Clusters.Count <= 0;
    }

    protected override bool TryDeserialize(byte[] serIndex)
    {
        try
        {
            // A null or empty buffer yields false without reaching the exception handler.
            if (serIndex == null || serIndex.Length == 0)
                return false;

            using (MemoryStream ms = new MemoryStream(serIndex))
            {
                BinaryReader reader = new BinaryReader(ms);
                int clusterLength = reader.ReadInt32();
                // A count of zero or less keeps the existing VideoIndex and its clusters.
                if (clusterLength > 0)
                {
                    VideoIndex = new VideoObjectIndex();
                    for (int i = 0; i < clusterLength; ++i)
                    {
                        int clen = reader.ReadInt32();
                        ColorCluster cclust = new ColorCluster();
                        // The reader expects each cluster to be preceded by its byte length.
                        cclust.Deserialize(reader.ReadBytes(clen));
                        VideoIndex.clusters.Add(cclust);
                    }
                }

                // Read and discarded; Serialize always writes 0 in this slot.
                int colorHistlenght = reader.ReadInt32();
                // A buffer that ends here leaves IsPrimary and Pattern unchanged.
                if (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    IsPrimary = reader.ReadBoolean();
                    if (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        int length = reader.ReadInt32();
                        // A length of 0 matches what Serialize writes when there is no descriptor
                        // or SerializeWithId returns null.
                        if(length == 0)
                        {
                            Pattern = null;
                        }
                        else
                            Pattern = ObjectIndex.CreateFromBytes(reader.ReadBytes(length));

                    }
                    else
                    {
                        Pattern = null; // Значит буфер имеет старый тип
                    }
                }

                // Buffers without the trailing flag read as not drawn.
                if (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    VideoIndex.IsDrawn = reader.ReadBoolean();
                }
                else
                    VideoIndex.IsDrawn = false;

                return true;
            }
        }
        catch (Exception ex)
        {
            // Any read failure is logged and reported as false; fields assigned before the failure
            // keep their new values.
            ErrorLogger.LogException(ex, "");
            return false;
        }
    }

    protected override byte[] Serialize()
    {
        try
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    // Clusters is the same list as VideoIndex.clusters, so the count matches the
                    // loop below.
                    writer.Write(Clusters.Count);
                    foreach (var cluster in VideoIndex.clusters)
                    {
                        cluster.Serialize(writer);
                    }

                    writer.Write(0);

                    writer.Write(IsPrimary);

                    if (Pattern != null)
                    {
                        byte[] bigDescriptorBuffer = Pattern.SerializeWithId();
                        if (bigDescriptorBuffer != null)
                        {
                            writer.Write(bigDescriptorBuffer.Length);
                            writer.Write(bigDescriptorBuffer);
                        }
                        else
                        {
                            writer.Write(0);
                        }
                    }
                    else
                        writer.Write(0);

                    writer.Write(VideoIndex.IsDrawn);
                }
                ms.Flush();
                // ToArray is called after the writer has been disposed, which flushes it;
                // MemoryStream.ToArray still works on a closed stream.
                return ms.ToArray();
            }
        }
        catch (Exception ex)
        {
            ErrorLogger.LogException(ex, "Ошибка при серилизации Index.");
            // Callers receive null when serialization fails.
            return null;
        }
    }

    /// <summary>
    /// Returns -1 for another format, with Guid.Empty accepted as any format; otherwise it returns
    /// a match count or the accept count from the parameters.
    /// </summary>
    public override int FindMatches(object indexatorSearchParams, ref double minResValueFor1Index)
    {
        // A null argument or one of another type is replaced by default IndexatorSearchParams.
        IndexatorSearchParams indexatorPatternSearchParams = InitSearchParams(indexatorSearchParams);

        if (indexatorPatternSearchParams.FormatId != GetFormatId() && indexatorPatternSearchParams.FormatId != Guid.Empty)
            return -1;

        List<AbstractIndex> patterns = indexatorPatternSearchParams.DeserializedPatternIndexes;

        // With no examples the search filters by type only. If no type matches, the result is 0.
        if (patterns.Count == 0)
        {
            List<PossibleClasses> typesOfObject = indexatorPatternSearchParams.TypeOfObjects;

            if (typesOfObject.Contains(PossibleClasses.Any))
            {
                // The type-only paths that accept return without touching minResValueFor1Index.
                return indexatorPatternSearchParams.GetSimilarCountToAcceptForIndexator();
            }

            if (Pattern != null && typesOfObject.Contains(Pattern.ClassKind))
            {
                return indexatorPatternSearchParams.GetSimilarCountToAcceptForIndexator();
            }

            minResValueFor1Index = 0.0;
            return 0;
        }

        if (indexatorPatternSearchParams.SearchCondition == SearchPatternCondition.CheckNegativeSingle)
        {
            // Negative-single search compares against all examples at once and accepts only when
            // that combined distance is below Threshold; minResValueFor1Index is left as passed.
            if(!(CalcDistanceForIndexator(indexatorPatternSearchParams) < indexatorPatternSearchParams.Threshold))
            {
                return 0;
            }
            return indexatorPatternSearchParams.GetSimilarCountToAcceptForIndexator();
        }

        int resCount = 0;
        double sum = 0.0;
        minResValueFor1Index = 0.0;
        // Every example is cast to MacroscopIndex by the foreach.
        foreach (MacroscopIndex index in patterns)
        {
            double resValueFor1Index = 0.0;
            if (SimilarityGreaterThanImpl(index, indexatorPatternSearchParams, out resValueFor1Index))
            {
                ++resCount;
            }

            // Non-matching examples add their value too. Example: values 0.2 and 1.0 over two
            // examples average to 0.6.
            minResValueFor1Index += resValueFor1Index;
        }

        // Always true here, because an empty list returned earlier.
        if (patterns.Count > 0)
            minResValueFor1Index /= patterns.Count;

        return resCount;
    }

    private IndexatorSearchParams InitSearchParams(object similarityGreaterThanParams)
    {
        if (similarityGreaterThanParams == null || !(similarityGreaterThanParams is IndexatorSearchParams))
            similarityGreaterThanParams = new IndexatorSearchParams();

        return similarityGreaterThanParams as IndexatorSearchParams;
    }

    /// <summary>
    /// With no descriptor, the minimum colour distance is returned if any example lacks a Pattern,
    /// and Constants.beforeInternalBigInitColor if all have one; with a descriptor, the list
    /// distance over all examples is returned.
    /// </summary>
    private double CalcDistanceForIndexator(IndexatorSearchParams indexatorPatternSearchParams)
    {
        if (indexatorPatternSearchParams.DeserializedPatternIndexes == null || indexatorPatternSearchParams.DeserializedPatternIndexes.Count == 0)
            return 0.0;

        if (Pattern == null)
        {
            if (!AllHavePattern(indexatorPatternSearchParams.DeserializedPatternIndexes))
                return ObsoleteCalcDistance(indexatorPatternSearchParams.DeserializedPatternIndexes);

            return Constants.beforeInternalBigInitColor;
        }

        // Reuses the buffer stored on the parameters but, unlike MacroscopSimilarityCoeff, does
        // not store a newly created one.
        FeatureVectors comparerBuffers = indexatorPatternSearchParams.TempBuffersForFind as FeatureVectors ?? new FeatureVectors();

        return Pattern.ComputeListDistance(indexatorPatternSearchParams.DeserializedPatternIndexes, comparerBuffers, indexatorPatternSearchParams.comparerParams);
    }

    private static bool AllHavePattern(IEnumerable<AbstractIndex> indexes)
    {
        return indexes.Cast<MacroscopIndex>().All(index => index.Pattern != null);
    }

    private double ObsoleteCalcDistance(IEnumerable<AbstractIndex> patterns)
    {
        // The minimum starts at Eps, so the result never exceeds Eps, and an empty sequence
        // returns Eps.
        double minRes = Constants.Eps;

        foreach (var p in patterns)
        {
            VideoObjectIndex indexx = ((MacroscopIndex)p).VideoIndex;
            // Examples drawn by the user are compared with the drawn-shape comparison.
            double res = indexx.IsDrawn ? this.VideoIndex.CompareWithDrawnByUser(indexx) : this.VideoIndex.CompareTo(indexx);

            if (res < minRes)
                minRes = res;
        }
        return minRes;
    }

    /// <summary>
    /// With StrongSearch and an example descriptor, the descriptor distance is checked first: below
    /// threshold it matches, at or above threshold × Constants.secondaryBigColorSearchMultiplyer
    /// the colour check is skipped, and in between colour decides. Without StrongSearch the colour
    /// check runs first and the descriptor distance second. resValueFor1Index stays 1.0 unless a
    /// descriptor distance was computed.
    /// </summary>
    private bool SimilarityGreaterThanImpl(MacroscopIndex index, IndexatorSearchParams indexatorPatternSearchParams, out double resValueFor1Index)
    {

        bool calcSimilarity = true;

        double treshold = indexatorPatternSearchParams.Threshold;
        resValueFor1Index = 1.0;

        if (index.Pattern != null && indexatorPatternSearchParams.StrongSearch == true)
        {
            // Descriptors of different kinds reject the example before any colour comparison.
            if (!CompatibleForComparison(index))
                return false;

            double dec = MacroscopSimilarityCoeff(index, indexatorPatternSearchParams);
            resValueFor1Index = dec;

            if (dec < treshold)
            {
                return true;
            }

            double mangle = treshold * Constants.secondaryBigColorSearchMultiplyer;

            if (dec >= mangle)
            {
                calcSimilarity = false;
            }
        }

        if (calcSimilarity)
        {
            if (CompareIndexes(index) < treshold)
            {
                return true;
            }
        }

        // Reached without StrongSearch after the colour check has failed, or with StrongSearch
        // after both checks have failed, in which case it is skipped.
        if (index.Pattern != null && indexatorPatternSearchParams.StrongSearch == false)
        {
            if (!CompatibleForComparison(index))
                return false;

            resValueFor1Index = MacroscopSimilarityCoeff(index, indexatorPatternSearchParams);
            return resValueFor1Index < treshold;
        }
        return false;
    }

    private bool CompatibleForComparison(MacroscopIndex index)
    {
        // An example without a descriptor is always treated as compatible.
        if (index.Pattern == null)
            return true;

        if (this.Pattern == null)
            return false;

        return this.Pattern.IsSameKind(index.Pattern);
    }

    private double MacroscopSimilarityCoeff(MacroscopIndex index, IndexatorSearchParams searchParams)
    {
        // The buffer is created and stored on the parameters before the Pattern check, so later
        // calls on the same search reuse it.
        FeatureVectors buffers = searchParams.TempBuffersForFind as FeatureVectors;
        if (buffers == null)
        {
            buffers = new FeatureVectors();
            searchParams.TempBuffersForFind = buffers;
        }

        if (this.Pattern == null)
            return Constants.beforeInternalBigInitColor;

        return this.Pattern.ComputeDistance(index.Pattern, buffers, searchParams.comparerParams);
    }

    public double CompareIndexes(MacroscopIndex index)
    {
        // A missing side of the colour data returns Constants.beforeInternalBigInitColor instead
        // of a comparison.
        if(index.Clusters.Count == 0 || Clusters.Count == 0)
            return Constants.beforeInternalBigInitColor;

        // The drawn flag of the example, not of this index, chooses the comparison.
        if (index.VideoIndex.IsDrawn)
        {
            return VideoIndex.CompareWithDrawnByUser(index.VideoIndex);
        }
        else
        {
            return VideoIndex.CompareTo(index.VideoIndex);
        }
    }

    /// <summary>
    /// Reports the descriptor's class, or Any when there is no descriptor.
    /// </summary>
    public override PossibleClasses GetPossibleClass()
    {
        if(Pattern != null)
            return Pattern.ClassKind;
        else
            return PossibleClasses.Any;
    }
}
