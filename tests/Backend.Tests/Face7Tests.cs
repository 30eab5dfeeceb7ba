using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FaceRecognition.Client.FaceDatabase;
using UglyToad.PdfPig;
using Xunit;

namespace Backend.Tests
{
    // Issue 42 (the client's face database): the face groups' report (111's FaceGroupsReportExporter, which the group
    // editor's export command runs after its save dialog): one row a group with its faces, then the database's total.
    public class Face7Tests
    {
        private static string BuildGroupsReport(Dictionary<string, int> facesCountToGroups, int allRecordsCount)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            var exporter = new FaceGroupsReportExporter();
            // The path the save dialog gives; the rest is the exporter's own build step.
            typeof(FaceGroupsReportExporter).GetField("_fullPathFileName", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(exporter, path);
            typeof(FaceGroupsReportExporter).GetMethod("GeneratePdfReport", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(exporter, new object[] { facesCountToGroups, allRecordsCount });
            try
            {
                using (var pdf = PdfDocument.Open(path))
                    return string.Join(" ", pdf.GetPages().Select(p => p.Text));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void GroupsReportListsEachGroupInOrderWithItsFacesAndTheTotal()
        {
            var text = BuildGroupsReport(new Dictionary<string, int> { { "Staff", 12 }, { "Visitors", 7 } }, 23);
            Assert.Contains("Staff", text);
            Assert.Contains("Visitors", text);
            Assert.True(text.IndexOf("Staff", StringComparison.Ordinal) < text.IndexOf("Visitors", StringComparison.Ordinal));
            Assert.Contains("12", text);
            Assert.Contains("7", text);
            Assert.Contains("23", text);
        }

        // A group name wider than its column is split over lines of the cell, none of its words lost.
        [Fact]
        public void GroupsReportKeepsALongGroupNameWhole()
        {
            var longName = string.Join(" ", Enumerable.Range(1, 40).Select(i => "Department" + i));
            var text = BuildGroupsReport(new Dictionary<string, int> { { longName, 3 } }, 3);
            Assert.Contains("Department1", text);
            Assert.Contains("Department40", text);
        }
    }
}
