/*
 * Holds the report parameters taken from the settings control and handed to the background build.
 * The channel list is copied, so later changes to the caller's list do not affect a running build.
 * The age ranges and groups are stored as given, so they stay shared with the caller.
 */
using System;
using System.Collections.Generic;
using FaceRecognition.Common;

namespace FaceRecognition.Client.Report.VisitorReport
{
    internal class VisitorsReportSearchOptions
    {
        public DateTime StartTimeUtc { get; }
        public DateTime EndTimeUtc { get; }
        public List<Guid> SelectedChannels { get; }
        public SelectedTimeStep SelectedTimeIndex { get; }
        public Dictionary<SelectedAgeRangeUpperValue, bool> SelectedAgeRanges { get; }
        public SelectedGender SelectedGender { get; }

        public SelectedEmotion SelectedEmotions { get; }

        public List<FaceGroup> SelectedGroups { get; }

        public VisitorsReportSearchOptions(DateTime startTimeUtc, DateTime endTimeUtc,
            IReadOnlyList<Guid> selectedChannels,
            SelectedTimeStep selectedTimeIndex, Dictionary<SelectedAgeRangeUpperValue, bool> selectedAgeRanges,
            SelectedGender selectedGender, SelectedEmotion selectedEmotions, List<FaceGroup> selectedGroups)
        {
            StartTimeUtc = startTimeUtc;
            EndTimeUtc = endTimeUtc;
            // The build reads index 0, so the list must not be empty.
            SelectedChannels = new List<Guid>(selectedChannels);
            SelectedTimeIndex = selectedTimeIndex;
            SelectedAgeRanges = selectedAgeRanges;
            SelectedGender = selectedGender;
            SelectedGroups = selectedGroups;
            SelectedEmotions = selectedEmotions;
        }
    }
}
