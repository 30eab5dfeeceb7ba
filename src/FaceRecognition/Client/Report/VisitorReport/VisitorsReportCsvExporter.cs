/*
 * Writes a visitor report to a UTF-8 text file with semicolon-separated rows. CreateCsvString
 * builds the whole content in memory. It starts with a total-visitors line followed by gender,
 * emotion and age breakdown lines, then repeats that block for unique visitors. A header row
 * follows, then one row per interval with its start time, visitor count and unique visitor count.
 * Export overwrites the target file with that text in one write.
 */
using FaceRecognition.Commands;
using FaceRecognition.Common;
using Localization.Strings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Strings = Localization.Strings;

namespace FaceRecognition.Client.Report.VisitorReport
{
    internal sealed class VisitorsReportCsvExporter
    {
        public static void Export(BuildVisitorReportCommandResult result, SelectedTimeStep timeIndex,
            DateTime startTime, string path)
        {
            var filecontent = CreateCsvString(result, timeIndex, startTime);
            // Passing false replaces any existing file instead of appending, and Encoding.UTF8
            // makes the writer emit a byte-order mark first.
            using (var sw = new StreamWriter(path, false, Encoding.UTF8))
            {
                sw.Write(filecontent);
                sw.Close();
            }
        }

        private static string CreateCsvString(BuildVisitorReportCommandResult result, SelectedTimeStep timeIndex, DateTime startTime)
        {
            // The estimate only sets the starting capacity; the builder grows past it if needed.
            var builder = new StringBuilder(EstimateFileSize(result.VisitorsCounts.Count));

            var countString = $"{Strings.FaceRecognitionPlugin.Reports.TotalVisitors} {result.VisitorsCounts.Sum()}";
            builder.AppendLine(countString);
            AppendHeaders(builder, result.GenderCounts, result.EmotionCounts, result.AgeCounts);

            countString = $"{Strings.FaceRecognitionPlugin.Reports.UniqueVisitors}: {result.UniqueVisitorsCounts.Sum()}";
            builder.AppendLine(countString);
            AppendHeaders(builder, result.UniqueGenderCounts, result.UniqueEmotionCounts, result.UniqueAgeCounts);

            var format = $"{Strings.Plugins.ShelfFullness.Time};{Strings.FaceRecognitionPlugin.Reports.Visitors};{Strings.FaceRecognitionPlugin.Reports.UniqueVisitors}";

            builder.AppendLine(format);

            // An unhandled step leaves the step at zero, so every row gets the same time. A month
            // is counted as a fixed 30 days, so rows do not follow calendar month boundaries.
            var timeSpan = TimeSpan.Zero;
            switch (timeIndex)
            {
                case SelectedTimeStep.Hour: timeSpan = TimeSpan.FromHours(1); break;
                case SelectedTimeStep.Day: timeSpan = TimeSpan.FromDays(1); break;
                case SelectedTimeStep.Week: timeSpan = TimeSpan.FromDays(7); break;
                case SelectedTimeStep.Month: timeSpan = TimeSpan.FromDays(30); break;
            }
            // Unlike the chart factory, the start is converted to local time but not aligned to
            // the step.
            var plotTime = startTime.ToLocalTime();
            // Row count follows VisitorsCounts, and UniqueVisitorsCounts is read at the same
            // position.
            for (var i = 0; i < result.VisitorsCounts.Count; i++)
            {
                string data;
                // The "G" format gives the current culture's short date plus long time.
                var dateString = string.Format("{0:G}", plotTime.ToLocalTime());
                data = $"{dateString};{result.VisitorsCounts[i]};{result.UniqueVisitorsCounts[i]}";

                builder.AppendLine(data);
                plotTime = plotTime + timeSpan;
            }
            return builder.ToString();
        }

        private static int EstimateFileSize(int count)
        {
            // Allows about 30 characters plus both column-label lengths plus 4 per line, for the
            // data rows plus 7. For example, labels of 8 and 15 characters with 24 counts give
            // (30+8+15+2+2)*(24+7) = 57*31 = 1767.
            return (30 + Strings.FaceRecognitionPlugin.Reports.Visitors.Length + Strings.FaceRecognitionPlugin.Reports.UniqueVisitors.Length + 2 + 2) * (count + 7);
        }

        /// <summary>
        /// Each dictionary must contain every key read below: Male, Female, the three emotions and
        /// the four age ranges. A missing key makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static void AppendHeaders(StringBuilder builder,
            IReadOnlyDictionary<FaceGender, int> genderCounts,
            IReadOnlyDictionary<SelectedEmotion, int> emotionCounts,
            IReadOnlyDictionary<SelectedAgeRangeUpperValue, int> ageCounts)
        {
            var headerString = $"{Strings.FaceRecognitionPlugin.Reports.Men}: {genderCounts[FaceGender.Male]}";
            builder.AppendLine(headerString);

            headerString = $"{Strings.FaceRecognitionPlugin.Reports.Women}: {genderCounts[FaceGender.Female]}";
            builder.AppendLine(headerString);

            headerString = $"{Strings.FaceRecognitionPlugin.Reports.Emotions}:";
            builder.AppendLine(headerString);

            headerString = $"{Strings.FaceRecognitionPlugin.Reports.PositiveEmotion}: {emotionCounts[SelectedEmotion.Positive]}";
            builder.AppendLine(headerString);

            headerString = $"{Strings.FaceRecognitionPlugin.Reports.NeutralEmotion}: {emotionCounts[SelectedEmotion.Neutral]}";
            builder.AppendLine(headerString);

            headerString = $"{Strings.FaceRecognitionPlugin.Reports.NegativeEmotion}: {emotionCounts[SelectedEmotion.Negative]}";
            builder.AppendLine(headerString);

            headerString = $"{Strings.FaceRecognitionPlugin.Reports.Age}:";
            builder.AppendLine(headerString);

            // Age labels are built from the enums' integer values. Each range runs from the
            // previous upper value to its own, with the first starting at a literal 0, and its
            // count is keyed by that upper value.
            headerString = $"{0}-{(int)SelectedAgeRangeUpperValue.Young}: {ageCounts[SelectedAgeRangeUpperValue.Young]}";
            builder.AppendLine(headerString);

            headerString = $"{(int)SelectedAgeRangeUpperValue.Young}-{(int)SelectedAgeRangeUpperValue.Adult}: {ageCounts[SelectedAgeRangeUpperValue.Adult]}";
            builder.AppendLine(headerString);

            headerString = $"{(int)SelectedAgeRangeUpperValue.Adult}-{(int)SelectedAgeRangeUpperValue.MiddleAged}: {ageCounts[SelectedAgeRangeUpperValue.MiddleAged]}";
            builder.AppendLine(headerString);

            headerString = $"{(int)SelectedAgeRangeUpperValue.MiddleAged}-{(int)SelectedAgeRangeUpperValue.Senior}: {ageCounts[SelectedAgeRangeUpperValue.Senior]}";
            builder.AppendLine(headerString);
        }
    }
}
