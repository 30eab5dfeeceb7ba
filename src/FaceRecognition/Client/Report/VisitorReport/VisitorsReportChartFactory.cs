/*
 * Turns a visitor-report command result into view-model data: a list of per-interval report items,
 * a chart view model with axis range and summary strings, and pie-chart view models with legends.
 * The constructor converts the start time to local time and aligns it to the start of the hour,
 * day or month for the selected step. It also picks the matching chart axis interval type.
 * CreateVisitorsReportItems reads that aligned start and CreateVisitorsChartVm reads the interval
 * type. Items come from walking the count lists in order, advancing the plot time by a fixed
 * interval per entry and labelling each entry in a step-specific way. Pie legends pair each enum
 * key with its localized description, its count against the total, and a brush chosen by position.
 */
using FaceRecognition.Commands;
using FaceRecognition.Common;
using GUISDK.Helpers;
using GUISDK.Themes;
using Localization.Strings;
using Strings = Localization.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls.DataVisualization.Charting;
using System.Windows.Media;

namespace FaceRecognition.Client.Report.VisitorReport
{
    internal class VisitorsReportChartFactory
    {
        /// <summary>
        /// Legend brushes are taken by entry position, so an age dictionary charted with this list
        /// must have no more than these four entries.
        /// </summary>
        public static readonly List<SolidColorBrush> AgeBrushes = new List<SolidColorBrush>
        {
            StyleDictionary.GreenBrushClient,
            StyleDictionary.BlueBrush,
            StyleDictionary.OrangeBrushForMouseOver,
            StyleDictionary.MediumGrayBrush
        };

        /// <summary>
        /// Used by position like the age brushes, so a gender dictionary charted with it may hold
        /// at most two entries.
        /// </summary>
        public static readonly List<SolidColorBrush> GenderBrushes = new List<SolidColorBrush>
        {
            StyleDictionary.BlueBrushForMouseOver,
            StyleDictionary.OrangeBrushForMouseOver
        };

        /// <summary>
        /// Three brushes, one per emotion entry, assigned in the dictionary's enumeration order.
        /// </summary>
        public static readonly List<SolidColorBrush> EmotionBrushes = new List<SolidColorBrush>
        {
            StyleDictionary.LightGreenBrushClient,
            StyleDictionary.DarkYellowBrushClient,
            StyleDictionary.RedBrush
        };

        /// <summary>
        /// Hour labels use 24-hour clock time, for example 14:00.
        /// </summary>
        public const string DateTimeFormatShortMins = "HH:mm";

        /// <summary>
        /// Day labels show the day number and the full month name, formatted with the current
        /// culture.
        /// </summary>
        public const string DateTimeFormatShortDay = "dd MMMM";

        public const string DateTimeFormatDayAndMonth = "dd.MM";

        public const string DateTimeFormatShortMonth = "MMMM";

        private readonly BuildVisitorReportCommandResult _result;

        private readonly SelectedTimeStep _selectedTimeStep;

        /// <summary>
        /// Added to the plot time once per count entry, and subtracted once from the chart's start
        /// time.
        /// </summary>
        private readonly TimeSpan _timeInterval;

        /// <summary>
        /// Set only by SetStartTimeAndIntervalType; for a step outside the four handled ones it and
        /// the local start keep their default values.
        /// </summary>
        private DateTimeIntervalType _intervalType;

        private DateTime _localStartTime;

        public VisitorsReportChartFactory(BuildVisitorReportCommandResult result, SelectedTimeStep selectedTimeStep, TimeSpan timeInterval, DateTime startTime)
        {
            _result = result;
            _selectedTimeStep = selectedTimeStep;
            _timeInterval = timeInterval;
            // The time is converted to local before alignment so that hour, day and month
            // boundaries follow the local clock.
            var localStartTime = startTime.ToLocalTime();
            SetStartTimeAndIntervalType(localStartTime);
        }

        public List<VisitorsReportItem> CreateVisitorsReportItems()
        {
            var items = new List<VisitorsReportItem>();
            var plotTime = _localStartTime;
            // The item count follows VisitorsCounts, and UniqueVisitorsCounts is read at the same
            // index, so it must be at least as long. For example, with an hourly step, an aligned
            // start of 09:00, a one-hour interval and three counts, the items are plotted at
            // 09:00, 10:00 and 11:00.
            for (var i = 0; i < _result.VisitorsCounts.Count; i++)
            {
                var visitorsCount = _result.VisitorsCounts[i];
                var uniqueVisitorsCount = _result.UniqueVisitorsCounts[i];
                var item = CreateVisitorsReportItem(plotTime, visitorsCount, uniqueVisitorsCount);
                items.Add(item);
                // Plot times advance by the fixed TimeSpan, not by calendar units.
                plotTime += _timeInterval;
            }
            return items;
        }

        public VisitorsChartVm CreateVisitorsChartVm(VisitorsReportSearchOptions pluginReportState, DateTime startTimeUtc, DateTime endTimeUtc)
        {
            // The axis begins one interval before the given start, which is converted to local
            // time here but is not aligned to the step.
            var start = startTimeUtc.ToLocalTime() - _timeInterval;
            var end = endTimeUtc.ToLocalTime();
            // Totals are rendered with a leading space, for example counts 3, 5 and 2 give " 10".
            var visitorsSumString = " " + _result.VisitorsCounts.Sum();
            var uniquevisitorsString = " " + _result.UniqueVisitorsCounts.Sum();
            var genderAndAgeString = CreateGenderAndAgeString(pluginReportState);
            var excludingGroupsString = CreateExcludingGroupsString(pluginReportState);
            return new VisitorsChartVm(start, end, _intervalType, visitorsSumString, uniquevisitorsString, genderAndAgeString, excludingGroupsString);
        }

        /// <summary>
        /// The title and the dictionary pass through unchanged; only the legend entries are derived
        /// here.
        /// </summary>
        public PieChartWithLegendVm<T> CreatePieChartWithLegendVm<T>(Dictionary<T, int> valuesDictionary,
            string title, List<SolidColorBrush> brushes) where T : IConvertible
        {
            var legendItems = CreatePieChartLegendItems(valuesDictionary, brushes);
            return new PieChartWithLegendVm<T>(title, valuesDictionary, legendItems);
        }

        private List<PieChartLegendItemInfo> CreatePieChartLegendItems<T>(Dictionary<T, int> sourceData, List<SolidColorBrush> brushes) where T : IConvertible
        {
            var pieChartLegendItemInfos = new List<PieChartLegendItemInfo>();
            // The sum is passed to each legend entry alongside its value. Keys and Values of a
            // Dictionary enumerate in the same order, so names[i] and values[i] belong to the same
            // entry.
            var sum = sourceData.Sum(item => item.Value);
            var names = sourceData.Keys.ToArray();
            var values = sourceData.Values.ToArray();
            for (var i = 0; i < sourceData.Count; i++)
            {
                // Keys that are not enums get no legend entry, but the brush index still follows
                // i, so every other entry keeps the brush for its own position.
                var enumItem = names[i] as Enum;
                if (enumItem == null)
                {
                    continue;
                }
                var legendItem = new PieChartLegendItemInfo(enumItem.GetLocalizedDescription(), values[i], sum, brushes[i]);
                pieChartLegendItemInfos.Add(legendItem);
            }
            return pieChartLegendItemInfos;
        }

        private VisitorsReportItem CreateVisitorsReportItem(DateTime startTimeLocal, int visitorsCount, int uniqueVisitorsCount)
        {
            var intervalString = CreateIntervalString(startTimeLocal);
            return new VisitorsReportItem(startTimeLocal, visitorsCount, uniqueVisitorsCount, intervalString);
        }

        /// <summary>
        /// For a step outside the four handled cases the label is an empty string.
        /// </summary>
        private string CreateIntervalString(DateTime startTimeLocal)
        {
            var result = string.Empty;

            switch (_selectedTimeStep)
            {
                case SelectedTimeStep.Hour:
                    result = CreateHourIntervalString(startTimeLocal);
                    break;
                case SelectedTimeStep.Day:
                    result = CreateDayIntervalString(startTimeLocal);
                    break;
                case SelectedTimeStep.Week:
                    result = CreateWeekIntervalString(startTimeLocal);
                    break;
                case SelectedTimeStep.Month:
                    result = CreateMonthIntervalString(startTimeLocal);
                    break;
            }
            return result;
        }

        private string CreateHourIntervalString(DateTime startTimeLocal)
        {
            // An hourly label runs from the start to 59 minutes later, so 14:00 becomes 14:00 and
            // 14:59 inserted into the localized from-to pattern.
            var endTimeLocal = startTimeLocal.AddMinutes(59);
            var startString = startTimeLocal.ToString(DateTimeFormatShortMins);
            var endString = endTimeLocal.ToString(DateTimeFormatShortMins);
            return string.Format(Strings.Plugins.ShelfFullness.Report.FromTo, startString, endString);
        }

        private string CreateDayIntervalString(DateTime startTimeLocal)
        {
            return startTimeLocal.ToString(DateTimeFormatShortDay);
        }

        private string CreateWeekIntervalString(DateTime startTimeLocal)
        {
            // A weekly label spans the start day plus six days, seven days inclusive, with both
            // ends shown as day.month.
            var endTimeLocal = startTimeLocal.AddDays(6);
            var startString = startTimeLocal.ToString(DateTimeFormatDayAndMonth);
            var endString = endTimeLocal.ToString(DateTimeFormatDayAndMonth);
            return string.Format(Strings.Plugins.ShelfFullness.Report.FromTo, startString, endString);
        }

        private string CreateMonthIntervalString(DateTime startTimeLocal)
        {
            return startTimeLocal.ToString(DateTimeFormatShortMonth);
        }

        private string CreateGenderAndAgeString(VisitorsReportSearchOptions pluginReportState)
        {
            var resultBuilder = new StringBuilder();

            // The age selection must answer for each of the four age ranges indexed below.
            var ages = pluginReportState.SelectedAgeRanges;
            // The gender phrase comes first and each selected age range is appended after a comma.
            // For example, Male with Young and Senior selected gives the Men, Young and Old
            // strings joined as "Men, Young, Old". An unhandled gender adds nothing, which leaves
            // the text starting with ", ".
            switch (pluginReportState.SelectedGender)
            {
                case SelectedGender.Both: resultBuilder.Append(Strings.FaceRecognitionPlugin.Reports.MenAndWomen); break;
                case SelectedGender.Male: resultBuilder.Append(Strings.FaceRecognitionPlugin.Reports.Men); break;
                case SelectedGender.Female: resultBuilder.Append(Strings.FaceRecognitionPlugin.Reports.Women); break;
            }

            if (ages[SelectedAgeRangeUpperValue.Young]) resultBuilder.Append($", {Strings.FaceRecognitionPlugin.Reports.Young}");
            if (ages[SelectedAgeRangeUpperValue.Adult]) resultBuilder.Append($", {Strings.FaceRecognitionPlugin.Reports.Adult}");
            if (ages[SelectedAgeRangeUpperValue.MiddleAged]) resultBuilder.Append($", {Strings.FaceRecognitionPlugin.Reports.MiddleAge}");
            if (ages[SelectedAgeRangeUpperValue.Senior]) resultBuilder.Append($", {Strings.FaceRecognitionPlugin.Reports.Old}");

            return resultBuilder.ToString();
        }

        private string CreateExcludingGroupsString(VisitorsReportSearchOptions pluginReportState)
        {
            var groups = pluginReportState.SelectedGroups;
            // With no selected groups the excluding-groups text is empty.
            if (groups.Count == 0)
                return string.Empty;

            var faceGroupsNames = new List<string>();
            faceGroupsNames.AddRange(groups.Select(group => group.Name));

            // The result is the localized label, a space, then the group names joined by ", ", so
            // groups A and B give the label followed by "A, B".
            var resultBuilder = new StringBuilder(Strings.FaceRecognitionPlugin.Reports.ExcludingGroups);
            resultBuilder.Append(" ");
            var names = string.Join(", ", faceGroupsNames);
            resultBuilder.Append(names);
            return resultBuilder.ToString();
        }

        /// <summary>
        /// Hour truncates minutes and seconds, so 14:37 becomes 14:00. Day and Week truncate to
        /// midnight, so a week starts on the start day itself rather than on a fixed weekday. Month
        /// moves to the first of the month. The rebuilt values carry DateTimeKind.Unspecified.
        /// </summary>
        private void SetStartTimeAndIntervalType(DateTime currentTime)
        {
            switch (_selectedTimeStep)
            {
                case SelectedTimeStep.Hour:
                    _localStartTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, 0, 0);
                    _intervalType = DateTimeIntervalType.Hours;
                    break;
                case SelectedTimeStep.Day:
                case SelectedTimeStep.Week:
                    _localStartTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day);
                    _intervalType = DateTimeIntervalType.Days;
                    break;
                case SelectedTimeStep.Month:
                    _localStartTime = new DateTime(currentTime.Year, currentTime.Month, 1);
                    _intervalType = DateTimeIntervalType.Months;
                    break;
                default:
                    break;
            }
        }
    }
}
