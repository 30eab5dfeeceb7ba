using System;
using System.Collections.Generic;
using System.Linq;
using AutoVPRSPlugin;
using PlateRecognition.Common.Export;
using Xunit;

namespace Backend.Tests
{
    /// <summary>091's file window export: the plates found in the archive go out as CSV through 070's exporter.</summary>
    public class Plates091Tests
    {
        private static List<AutoVPRSExportResult> Plates()
        {
            return new List<AutoVPRSExportResult>
            {
                new AutoVPRSExportResult { TimeUtc = new DateTime(2026, 1, 2, 3, 4, 5), PlateText = "A123BC", Groups = "Staff",
                    LastName = "Ivanov", FirstName = "Ivan", CarBrand = "Lada", Channels = "Gate", Direction = "In" },
                new AutoVPRSExportResult { TimeUtc = new DateTime(2026, 1, 2, 3, 5, 0), PlateText = "B456DE", Groups = "" },
            };
        }

        [Fact]
        public void ShortExportHoldsTimePlateAndGroupsOnly()
        {
            var csv = new AutoVPRSExportCsvAndXls<AutoVPRSExportResult>(Plates(), true).ExportCsv();
            var lines = csv.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(3, lines.Length);
            Assert.All(lines, line => Assert.Equal(3, line.Split(';').Length));
            Assert.Contains("A123BC", lines[1]);
            Assert.DoesNotContain("Ivanov", csv);
        }

        [Fact]
        public void LongExportAddsOwnerCarChannelAndDirection()
        {
            var csv = new AutoVPRSExportCsvAndXls<AutoVPRSExportResult>(Plates(), false).ExportCsv(false);
            var lines = csv.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(2, lines.Length);
            Assert.Equal(11, lines[0].Split(';').Length);
            foreach (var value in new[] { "A123BC", "Staff", "Ivanov", "Ivan", "Lada", "Gate", "In" })
                Assert.Contains(value, lines[0].Split(';').Select(v => v.Trim('"')));
        }
    }
}
