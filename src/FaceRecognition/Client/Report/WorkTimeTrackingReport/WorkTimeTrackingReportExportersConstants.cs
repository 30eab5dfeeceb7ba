/*
 * Ordered name lists and one lookup fix the spreadsheet layout that the exporter writes. Headers
 * and AdditionalProperties must match in order and length, eight entries each, because captions
 * and item values are placed by position. The sixth entry of each spans two columns.
 * SettingsProperties lines up the same way with the four SettingsHeaders that follow the
 * regulations caption.
 */
using Localization.Strings;
using System.Collections.Generic;
using Strings = Localization.Strings.Plugins.WorkTimeTracking;

namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    using FaceRecognitionPlugin = Localization.Strings.FaceRecognitionPlugin;
    internal static class WorkTimeTrackingReportExportersConstants
    {
        /// <summary>
        /// Maps an item column's property name to the bool property whose true value colours that
        /// cell's font orange.
        /// </summary>
        public static readonly Dictionary<string, string> AlarmProperties = new Dictionary<string, string>
        {
            {"DateTimeFirstEntrance", "IsViolationTimeFrom"},
            {"DateTimeLastExit", "IsViolationTimeTo"},
            {"TotalTimeInZone", "IsViolationInterval"},
        };

        public static readonly List<string> Headers = new List<string>
        {
            FaceRecognitionPlugin.lastName,
            FaceRecognitionPlugin.firstName,
            FaceRecognitionPlugin.patronymic,
            Strings.FirstEntrance,
            Strings.LastExit,
            Strings.AllTimeSpentInZone,
            Strings.StayCount,
            FaceRecognitionPlugin.Groups,
        };

        public static readonly List<string> SettingsHeaders = new List<string>
        {
            Strings.Regulations,
            Strings.FirstEntrance,
            Strings.LastExit,
            Strings.MinInHours,
            Strings.MaxInHours,
        };

        /// <summary>
        /// These names are matched by reflection against the public properties of
        /// WorkTimeTrackingReportSettingsVm.
        /// </summary>
        public static readonly List<string> SettingsProperties = new List<string>
        {
            "TimeSelectorFrom",
            "TimeSelectorTo",
            "MinInterval",
            "MaxInterval",
        };

        public static readonly List<string> AdditionalProperties = new List<string>
        {
            "LastName",
            "FirstName",
            "Patronymic",
            "DateTimeFirstEntrance",
            "DateTimeLastExit",
            "TotalTimeInZone",
            "IntervalsCount",
            "GroupsString",
        };
    }
}
