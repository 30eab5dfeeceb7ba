using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FaceRecognition;
using FaceRecognition.Client.Report.VisitorReport;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using Xunit;

namespace Backend.Tests
{
    // Issue 42 (part face8): the visitor statistics report's CSV export (111's VisitorsReportCsvExporter over the
    // server's BuildVisitorReportCommandResult): totals, the breakdowns by gender, emotion and age range, a row a step.
    public class Face8Tests
    {
        [Fact]
        public void VisitorCsvHoldsTheBreakdownsAndARowAStep()
        {
            var genders = new Dictionary<FaceGender, int> { { FaceGender.Male, 11 }, { FaceGender.Female, 12 } };
            var emotions = new Dictionary<SelectedEmotion, int> { { SelectedEmotion.Positive, 21 }, { SelectedEmotion.Neutral, 22 }, { SelectedEmotion.Negative, 23 } };
            var ages = new Dictionary<SelectedAgeRangeUpperValue, int>
            {
                { SelectedAgeRangeUpperValue.Young, 31 }, { SelectedAgeRangeUpperValue.Adult, 32 },
                { SelectedAgeRangeUpperValue.MiddleAged, 33 }, { SelectedAgeRangeUpperValue.Senior, 34 }
            };
            var result = new BuildVisitorReportCommandResult(new List<int> { 5, 7, 9 }, genders, ages, new List<int> { 1, 2, 3 },
                genders, ages, emotions, emotions, false, Guid.NewGuid(), 1.0);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                VisitorsReportCsvExporter.Export(result, SelectedTimeStep.Hour, new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc), path);
                var lines = File.ReadAllLines(path);

                Assert.EndsWith(" 21", lines[0]);
                Assert.Contains(lines, l => l.EndsWith(": 6"));
                // Positive, neutral and negative emotions in that order; the age ranges from 0 up to each bound.
                Assert.Contains(lines, l => l.EndsWith(": 21"));
                Assert.Contains(lines, l => l.EndsWith(": 23"));
                Assert.Equal(2, lines.Count(l => l == "0-18: 31"));
                Assert.Equal(2, lines.Count(l => l == "18-30: 32"));
                Assert.Equal(2, lines.Count(l => l == "30-45: 33"));
                Assert.Equal(2, lines.Count(l => l == "45-100: 34"));
                // One row an hour: the visitors and the unique visitors of that step.
                var rows = lines.Skip(lines.Length - 3).Select(l => l.Split(';')).ToList();
                Assert.Equal(new[] { "5", "7", "9" }, rows.Select(r => r[1]));
                Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r[2]));
                Assert.Equal(TimeSpan.FromHours(1), DateTime.Parse(rows[1][0]) - DateTime.Parse(rows[0][0]));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
