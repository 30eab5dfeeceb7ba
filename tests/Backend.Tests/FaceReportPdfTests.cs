using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.Report.Export;
using UglyToad.PdfPig;
using Xunit;

namespace Backend.Tests
{
    // Issue 42 (client reports): the face report's PDF export (111's PdfFaceReportExporter, which the report's export
    // hands its found faces): one table row a face, its columns those of the analyst's module, written as a PDF file.
    public class FaceReportPdfTests
    {
        [Fact]
        public void PdfHoldsARowAFaceWithTheModulesColumns()
        {
            var results = new List<FaceExportResult>
            {
                new FaceExportResult { TimeUtc = new DateTime(2026, 12, 1, 9, 30, 0, DateTimeKind.Utc), LastName = "Ivanov", FirstName = "Petr",
                    Channels = "Entrance", Similarity = "87", Gender = "Malegender" },
                new FaceExportResult { TimeUtc = new DateTime(2026, 12, 1, 9, 45, 0, DateTimeKind.Utc), LastName = "Sidorova", FirstName = "Anna",
                    Channels = "Hall", Similarity = "92", Gender = "Femalegender" },
            };
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            try
            {
                // The light module's report: person columns and similarity, no demographics.
                new PdfFaceReportExporter(results, DateTime.UtcNow, false, false, ClientFaceUtils.LightAnalystId).ExportPdfToFile(path);

                using (var pdf = PdfDocument.Open(path))
                {
                    var text = string.Join(" ", pdf.GetPages().Select(p => p.Text));
                    Assert.Contains("Ivanov", text);
                    Assert.Contains("Sidorova", text);
                    Assert.Contains("Entrance", text);
                    Assert.Contains("92", text);
                    Assert.DoesNotContain("gender", text);
                    Assert.True(text.IndexOf("Ivanov", StringComparison.Ordinal) < text.IndexOf("Sidorova", StringComparison.Ordinal));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
