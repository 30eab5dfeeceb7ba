using System;
using System.Collections.Generic;

namespace Gardalor.Archiving
{
    /// <summary>
    /// Turns an event search's selections (channels, categories, event types, initiators) into WHERE conditions of
    /// a RawQueryOptions: a selection becomes one group, its items joined by OR. An enum item is compared as the
    /// int its column holds. No selection, or an empty one, adds no condition.
    /// </summary>
    public static class RawQueryOptionsHelper
    {
        public static void AddComparison<T>(RawQueryOptions options, int colIndex, ArchiveDbDataComparisonTypes comparisonType,
            SelectedItemsStrict<T> selection)
        {
            var parameters = new ComparisonParameters();
            parameters.AddToComparisonParameters(colIndex, comparisonType, selection);
            AddComparison(options, parameters);
        }

        /// <summary>All the conditions gathered in the parameters, as one group (any of them matches).</summary>
        public static void AddComparison(RawQueryOptions options, ComparisonParameters parameters)
        {
            if (parameters.ColIndices.Count > 0)
                options.AddComparison(parameters.ColIndices, parameters.ComparisonTypes, parameters.Data);
        }
    }

    /// <summary>Conditions gathered from several selections, to be added as one OR group.</summary>
    public class ComparisonParameters
    {
        public readonly List<int> ColIndices = new List<int>();
        public readonly List<ArchiveDbDataComparisonTypes> ComparisonTypes = new List<ArchiveDbDataComparisonTypes>();
        public readonly List<object> Data = new List<object>();

        public void AddToComparisonParameters<T>(int colIndex, ArchiveDbDataComparisonTypes comparisonType, SelectedItemsStrict<T> selection)
        {
            if (selection == null || selection.Items == null)
                return;
            foreach (T item in selection.Items)
            {
                ColIndices.Add(colIndex);
                ComparisonTypes.Add(comparisonType);
                Data.Add(item is Enum ? (object)Convert.ToInt32(item) : item);
            }
        }
    }
}
