using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor.Analysis;

namespace Gardalor.Archiving.InteractiveSearch
{
    /// <summary>
    /// How the examples of an indexator search are applied to an object's indexes.
    /// </summary>
    public enum SearchPatternCondition
    {
        Unknown,
        /// <summary>One combined check against all examples, accepted below Threshold.</summary>
        CheckNegativeSingle,
        /// <summary>Any similarity to any one example is enough.</summary>
        Impression,
        /// <summary>The indexes of the compressed picture are used.</summary>
        InequalityFullWide,
        /// <summary>Every example must be matched (McIndex: one matching example stands for all of them).</summary>
        All,
        /// <summary>The examples stand for one object: the indexes compared are the ones the indexator picks for them.</summary>
        AverageColor
    }

    /// <summary>
    /// The indexator part of an interactive search: the example indexes, the object types searched
    /// for, the distance threshold and how many examples an index must match.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class IndexatorSearchParams
    {
        public IndexatorSearchParams()
        {
        }

        /// <summary>A search for one example index, accepted below the given distance.</summary>
        public IndexatorSearchParams(AbstractIndex pattern, double threshold)
        {
            DeserializedPatternIndexes.Add(pattern);
            Threshold = threshold;
        }

        public Guid FormatId;

        public List<AbstractIndex> DeserializedPatternIndexes = new List<AbstractIndex>();

        /// <summary>The examples as the client sends them (their stored indexes).</summary>
        public List<IndexatorPattern> ObjectPatterns = new List<IndexatorPattern>();

        /// <summary>The examples' indexes compared with: each readable example's own.</summary>
        public void ConstructPatternIndexes()
        {
            DeserializedPatternIndexes = ObjectPatterns.Select(p => p.GetDeserializedIndex()).Where(i => i != null).ToList();
        }

        /// <summary>The examples' indexes compared with: the ones the indexator picks for them (AverageColor).</summary>
        public void ConstructAverageIndexes(IIndexator indexator)
        {
            var indexes = new List<MotionObjectIndex>();
            indexator.SelectMotionIndexes(ObjectPatterns, ref indexes);
            DeserializedPatternIndexes = indexes.Cast<AbstractIndex>().ToList();
        }

        public List<PossibleClasses> TypeOfObjects = new List<PossibleClasses>();

        public SearchPatternCondition SearchCondition;

        public double Threshold;

        public bool StrongSearch;

        /// <summary>The search follows objects across cameras (its results are not cut to objectsNum).</summary>
        public bool IsInterCameraSearch;

        // Comparison buffers kept between comparisons of one search (a FeatureVectors once set).
        public object TempBuffersForFind;

        public ComparisonOptions comparerParams;

        /// <summary>
        /// How many examples an index must match to be accepted: one for a single or any-similarity
        /// search, otherwise every example (at least one).
        /// </summary>
        public int GetSimilarCountToAcceptForIndexator()
        {
            if (SearchCondition == SearchPatternCondition.CheckNegativeSingle || SearchCondition == SearchPatternCondition.Impression)
                return 1;
            return Math.Max(1, DeserializedPatternIndexes.Count);
        }

        /// <summary>The classes the search asks for (088's motion object store filters on them).</summary>
        public List<PossibleClasses> GetDesiredClasses() => TypeOfObjects;

        /// <summary>The subclasses the search asks for: these parameters name none, so the store does not filter on them.</summary>
        public List<int> GetDesiredSubClasses() => new List<int>();
    }
}
