using System;
using System.Collections.Generic;
using Gardalor.Action_;
using Gardalor.ScheduledReports;
using Xunit;

namespace Backend.Tests
{
    public class CommonTools2Tests
    {
        private sealed class Settings : IScheduledReportSettings
        {
            public ReportPeriod Period { get; set; }
            public ScheduledReportType ScheduledReportType { get; set; }
            public List<TimeInterval> Intervals { get; set; }
        }

        // A scheduled report's summary: the plug-in's name, the count of periods and the span shown up to
        // the last whole minute of the period (its end minus one minute), in local time.
        [Fact]
        public void ReportSummaryCountsThePeriodsAndEndsAMinuteBeforeThePeriodEnd()
        {
            var end = new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc);
            var day = new DateTime(2026, 3, 1);
            var settings = new Settings
            {
                Period = new ReportPeriod(end, TimeSpan.FromHours(6)),
                ScheduledReportType = ScheduledReportType.HtmlTable,
                Intervals = new List<TimeInterval> { new TimeInterval(day.AddHours(9), day.AddHours(18)) },
            };

            string summary = ReportTextBuilder.GetSummary(settings, "Counter");

            Assert.StartsWith("<font face=\"Open Sans\" color=\"black\"><b>Counter.</b><br><br>", summary);
            // No language loaded: the localized words come back as their keys.
            Assert.Contains(" 6 Common.Action.HoursLower ", summary);
            Assert.Contains($" {end.AddHours(-6).ToLocalTime():g}", summary);
            Assert.Contains($" {end.AddMinutes(-1).ToLocalTime():g}", summary);
            Assert.DoesNotContain($" {end.ToLocalTime():g}", summary);
            Assert.EndsWith("</font><br><br>", summary);
        }
    }
}
