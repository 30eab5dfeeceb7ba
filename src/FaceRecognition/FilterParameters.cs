/*
 * Carries the criteria for filtering face events. It holds either selected groups, restricted to
 * identified faces, or a byte-array index for archive search, plus a search threshold and an alarm
 * temperature. Each public constructor sets one selector and nulls the other.
 */
using System.Collections.Generic;
using FaceRecognition.Common;

namespace FaceRecognition
{
    public class FilterParameters
    {
        public FilterParameters(List<FaceGroup> selectedGroups, int thresholdForArchiveSearch, double alarmTemperatureDegreesCelsius)
        {
            SelectedGroups = selectedGroups;
            IndexForArchiveSearch = null;
            ThresholdForArchiveSearch = thresholdForArchiveSearch;
            AlarmTemperatureDegreesCelsius = alarmTemperatureDegreesCelsius;
            IsOnlyIdentified = true;
        }

        public FilterParameters(byte[] indexForArchiveSearch, int thresholdForArchiveSearch, double alarmTemperatureDegreesCelsius)
        {
            SelectedGroups = null;
            IndexForArchiveSearch = indexForArchiveSearch;
            ThresholdForArchiveSearch = thresholdForArchiveSearch;
            AlarmTemperatureDegreesCelsius = alarmTemperatureDegreesCelsius;
            IsOnlyIdentified = false;
        }

        /// <summary>
        /// Used by GetEmptyFilterParameters: both selectors are null, the threshold and temperature
        /// are zero, and IsOnlyIdentified is false.
        /// </summary>
        private FilterParameters()
        {
            IsOnlyIdentified = false;
        }

        public List<FaceGroup> SelectedGroups { get; }
        public byte[] IndexForArchiveSearch { get; }
        public int ThresholdForArchiveSearch { get; }
        /// <summary>
        /// The only settable property, so the alarm temperature can be changed after construction.
        /// </summary>
        public double AlarmTemperatureDegreesCelsius { get; set; }
        public bool IsOnlyIdentified { get; }

        public static FilterParameters GetEmptyFilterParameters()
        {
            return new FilterParameters();
        }
    }
}
