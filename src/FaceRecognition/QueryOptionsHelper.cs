/*
 * Appends archive query comparisons for face-report filters to a RawQueryOptions and returns the
 * same object, so calls can be chained. AddQueryOptionsName adds a contains-style pattern for each
 * non-empty name part and always adds an equality-to-true check on field 1. AddQueryOptionsFilter
 * turns the gender choice, emotion flags and age-range checkboxes into comparisons. It skips a
 * criterion entirely when everything in it is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;

namespace FaceRecognition
{
    public static class QueryOptionsHelper
    {
        /// <summary>
        /// Each name is wrapped in % on both sides, so "Ann" becomes "%Ann%"; null or empty parts
        /// add nothing. The field-1 comparison is appended even when no name is given.
        /// </summary>
        public static RawQueryOptions AddQueryOptionsName(RawQueryOptions queryOptions, string lastName, string firstName, string patronymic)
        {
            var isNameSpecified = !string.IsNullOrEmpty(lastName);
            var isFirstNameSpecified = !string.IsNullOrEmpty(firstName);
            var isPatronymicSpecified = !string.IsNullOrEmpty(patronymic);

            if (isNameSpecified)
            {
                queryOptions.AddComparison(2, ArchiveDbDataComparisonTypes.UnevaluatedIsMatching, $"%{lastName}%");
            }
            if (isFirstNameSpecified)
            {
                queryOptions.AddComparison(3, ArchiveDbDataComparisonTypes.UnevaluatedIsMatching, $"%{firstName}%");
            }
            if (isPatronymicSpecified)
            {
                queryOptions.AddComparison(4, ArchiveDbDataComparisonTypes.UnevaluatedIsMatching, $"%{patronymic}%");
            }
            queryOptions.AddComparison(1, ArchiveDbDataComparisonTypes.UnevaluatedIsEqual, true);
            return queryOptions;
        }

        public static RawQueryOptions AddQueryOptionsFilter(RawQueryOptions queryOptions, SelectedGender selectedGender, Dictionary<SelectedAgeRangeUpperValue, bool> selectedAgeRanges, SelectedEmotion selectedEmotion)
        {
            if (selectedGender != SelectedGender.Both)
            {
                // Male maps to 2 and any other value except Both maps to 1.
                var genderValue = selectedGender == SelectedGender.Male ? 2 : 1;
                queryOptions.AddComparison(14, ArchiveDbDataComparisonTypes.UnevaluatedIsEqual, genderValue);
            }
            // SelectedEmotion is used as a flag set. All three flags means no emotion filter. A
            // single flag compares equal to its own value: Positive 2, Neutral 1, Negative 3. Two
            // flags compare not-equal to the missing one's value, so Positive|Neutral excludes 3.
            // A value with no flags, or any unlisted combination, throws.
            switch (selectedEmotion)
            {
                case SelectedEmotion.Positive | SelectedEmotion.Neutral | SelectedEmotion.Negative:
                    break;
                case SelectedEmotion.Positive:
                    queryOptions.AddComparison(18, ArchiveDbDataComparisonTypes.UnevaluatedIsEqual, 2);
                    break;
                case SelectedEmotion.Neutral:
                    queryOptions.AddComparison(18, ArchiveDbDataComparisonTypes.UnevaluatedIsEqual, 1);
                    break;
                case SelectedEmotion.Negative:
                    queryOptions.AddComparison(18, ArchiveDbDataComparisonTypes.UnevaluatedIsEqual, 3);
                    break;
                case SelectedEmotion.Positive | SelectedEmotion.Neutral:
                    queryOptions.AddComparison(18, ArchiveDbDataComparisonTypes.UnevaluatedIsNotEqual, 3);
                    break;
                case SelectedEmotion.Positive | SelectedEmotion.Negative:
                    queryOptions.AddComparison(18, ArchiveDbDataComparisonTypes.UnevaluatedIsNotEqual, 1);
                    break;
                case SelectedEmotion.Neutral | SelectedEmotion.Negative:
                    queryOptions.AddComparison(18, ArchiveDbDataComparisonTypes.UnevaluatedIsNotEqual, 2);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(selectedEmotion), selectedEmotion, null);
            }
            // When every range is checked, no age comparison is added. An empty dictionary also
            // adds none, because All returns true for it.
            if (!selectedAgeRanges.All(pair => pair.Value == true))
            {
                var ageRangeIds = new List<int>();
                var ageRangeChecks = new List<ArchiveDbDataComparisonTypes>();
                var ageRangeValues = new List<object>();
                // Only checked entries contribute. Each adds the same field id 13, a comparison
                // type and a value at the same position in the three parallel lists, which
                // AddComparison receives together.
                foreach (var ageRange in selectedAgeRanges)
                {
                    if (ageRange.Value == true)
                    {

                        switch (ageRange.Key)
                        {
                            case SelectedAgeRangeUpperValue.Young:
                                ageRangeChecks.Add(ArchiveDbDataComparisonTypes.Less);
                                ageRangeValues.Add(18);
                                break;
                            case SelectedAgeRangeUpperValue.Adult:
                                // Between takes its two bounds as a Tuple, so Adult passes the
                                // pair (18, 30).
                                ageRangeChecks.Add(ArchiveDbDataComparisonTypes.Between);
                                ageRangeValues.Add(new Tuple<object, object>(18, 30));
                                break;
                            case SelectedAgeRangeUpperValue.MiddleAged:
                                ageRangeChecks.Add(ArchiveDbDataComparisonTypes.Between);
                                ageRangeValues.Add(new Tuple<object, object>(30, 45));
                                break;
                            case SelectedAgeRangeUpperValue.Senior:
                                ageRangeChecks.Add(ArchiveDbDataComparisonTypes.LessOrUnknown);
                                ageRangeValues.Add(45);
                                break;
                            default:
                                // Only reached for checked entries; an unknown key whose value is
                                // false is skipped without error.
                                throw new ArgumentOutOfRangeException(nameof(ageRange), ageRange.Key, "Wrong age range in face report!");
                        }
                        ageRangeIds.Add(13);
                    }
                }
                queryOptions.AddComparison(ageRangeIds, ageRangeChecks, ageRangeValues);
            }
            return queryOptions;
        }
    }
}
