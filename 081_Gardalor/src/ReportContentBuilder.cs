/*
 * Turns a scheduled report result into a list of MIME entities for one mail: an HTML part with the
 * result summary comes first, followed by parts chosen by report type. HTML tables go inline or,
 * when too large, become HTML attachments. Charts become separate HTML bodies with linked PNG
 * images. CSV and XLSX results become base64 attachments. GetReportContent sets the file-name
 * prefix that the attachment helpers read, so it must run before them, and one instance should not
 * build two mails at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using Gardalor;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.ReportResults;

internal class ReportContentBuilder
{
    /// <summary>
    /// Text bodies and attachments are all encoded as UTF-8, and the inline size limit is measured
    /// in UTF-8 bytes rather than characters.
    /// </summary>
    private static readonly Encoding TextEncoding = Encoding.UTF8;
    /// <summary>
    /// Byte threshold above which an HTML table is sent as an attachment instead of inline: a
    /// 100,000-byte table becomes an attachment, while a 92,160-byte one stays inline.
    /// </summary>
    private const int MaxInlineHtmlSize = 92160;
    private string _fileNamePrefix;

    public List<MimeEntity> GetReportContent(IScheduledReportResult report, string analyticName)
    {
        // Rebuilt on every call from the analyst name and the local time, so attachments from one
        // mail share a prefix; an empty name yields a prefix beginning with an underscore.
        _fileNamePrefix = $"{analyticName}_{DateTime.Now.ToString(DateFormats.FileNameDateTime)}";
        ScheduledReportType reportType = report.ReportType;
        var list = new List<MimeEntity>();
        // Newlines become HTML line breaks so the summary keeps its lines in the html part; for
        // example, two lines "a" and "b" become "a<br>b".
        string text = report.ResultSummary.Replace('\n'.ToString(), "<br>");
        var item = new TextPart("html")
        {
            Text = text
        };
        list.Add(item);
        // Each case checks that the result's runtime type matches its declared report type and
        // throws InvalidCastException if it does not; an unknown report type throws
        // ArgumentOutOfRangeException.
        switch (reportType)
        {
            case ScheduledReportType.HtmlTable:
            {
                if (!(report is HtmlTableReportResult htmlTableReportResult))
                {
                    throw new InvalidCastException($"Recieved {report.GetType()} when expected {"HtmlTableReportResult"}");
                }
                SaveHtmlToMail(htmlTableReportResult.HtmlFormattedStrings, list);
                break;
            }
            case ScheduledReportType.Chart:
                {
                    if (!(report is ChartReportResult chartReportResult))
                    {
                        throw new InvalidCastException($"Recieved {report.GetType()} when expected {"ChartReportResult"}");
                    }
                    SaveImageToMail(chartReportResult, list);
                    break;
                }
            case ScheduledReportType.Csv:
                {
                    if (!(report is CsvReportResult csvReportResult))
                    {
                        throw new InvalidCastException($"Recieved {report.GetType()} when expected {"CsvReportResult"}");
                    }
                    SaveCsvToMail(csvReportResult.CsvReports, list);
                    break;
                }

            case ScheduledReportType.Xlsx:
            {
                if (!(report is XlsxReportResult xlsxReportResult))
                {
                    throw new InvalidCastException($"Recieved {report.GetType()} when expected {"XlsxReportResult"}");
                }
                SaveXlsxToMail(xlsxReportResult.XlsxBytes, list);
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
        return list;
    }

    private static MimeEntity CreateBodyWithImages(Dictionary<string, Bitmap> images, string html)
    {
        var bodyBuilder = new BodyBuilder();
        foreach (KeyValuePair<string, Bitmap> item in images)
        {
            var memoryStream = new MemoryStream();
            item.Value.Save(memoryStream, ImageFormat.Jpeg);
            memoryStream.Position = 0;
            var contentType = new ContentType("image", "jpg");
            MimeEntity mimePart = bodyBuilder.LinkedResources.Add($"{item.Key}.jpg", memoryStream, contentType);
            mimePart.ContentId = item.Key + ".jpg";
        }
        bodyBuilder.HtmlBody = html;
        return bodyBuilder.ToMessageBody();
    }

    private void SaveImageToMail(ChartReportResult result, ICollection<MimeEntity> mail)
    {
        var num = 0;
        // Each chart becomes its own multipart body whose HTML references the PNG by content id,
        // so the image renders inside the mail rather than as a plain attachment.
        foreach (var chart in result.Charts)
        {
            var memoryStream = new MemoryStream();
            var bitmap = BitmapFactory.Create(chart.GetImageSize().Width, chart.GetImageSize().Height, chart.GetValues());
            bitmap.Save(memoryStream, ImageFormat.Png);
            // The bitmap is released once its PNG bytes are in the stream, and the stream is
            // rewound so the MIME part reads the image from the start.
            bitmap.Dispose();
            memoryStream.Position = 0;
            var bodyBuilder = new BodyBuilder();
            // Content ids are numbered from 1 in chart order, such as chart(1).png and
            // chart(2).png, and must match the cid: reference in the HTML below.
            var text = $"chart({++num}).png";
            var contentType = new ContentType("image", "png");
            var mimePart = bodyBuilder.LinkedResources.Add(text, memoryStream, contentType);
            mimePart.ContentId = text;
            bodyBuilder.HtmlBody = $"{chart.GetName()}\n" + "<p><img src=\"cid:" + mimePart.ContentId + "\">";
            mail.Add(bodyBuilder.ToMessageBody());
        }
    }

    private void SaveHtmlToMail(List<string> htmlStrings, ICollection<MimeEntity> mail)
    {
        // Only oversized tables advance this counter, so the numbers count attachments: tables
        // that are small, large and large give one inline part, then attachments (1) and (2).
        var num = 0;
        foreach (var html in htmlStrings)
        {
            if (TextEncoding.GetByteCount(html) > MaxInlineHtmlSize)
            {
                SaveHtmlAttachmentToMail(html, ++num, mail);
                continue;
            }
            var textPart = new TextPart("html");
            textPart.SetText(TextEncoding, html);
            mail.Add(textPart);
        }
    }

    private void SaveHtmlAttachmentToMail(string html, int number, ICollection<MimeEntity> mail)
    {
        // Wraps the fragment in a complete HTML document so the attachment opens as a standalone
        // page.
        var s = $"<!DOCTYPE html><html><body>{html}</body></html>";
        var memoryStream = new MemoryStream(TextEncoding.GetBytes(s))
        {
            Position = 0L
        };
        var text = $"{_fileNamePrefix} ({number}).html";
        // Base64 transfer encoding and an attachment disposition make the HTML arrive as a
        // downloadable file named with the shared prefix and the attachment number.
        var mimePart = new MimePart("text", "html")
        {
            ContentObject = new ContentObject(memoryStream, ContentEncoding.Default),
            ContentDisposition = new ContentDisposition("attachment"),
            ContentTransferEncoding = ContentEncoding.Base64,
            FileName = text
        };
        mail.Add(mimePart);
    }

    private void SaveCsvToMail(List<CsvReport> csvReports, ICollection<MimeEntity> mail)
    {
        foreach (var csvReport in csvReports)
        {
            var memoryStream = new MemoryStream(TextEncoding.GetBytes(csvReport.CsvString))
            {
                Position = 0L
            };
            // Rebuilt on each pass so that CSV parts added in earlier iterations count as taken
            // names; text parts and multiparts are filtered out because they carry no file name.
            var source = from mimeEntry in mail
                where mimeEntry is MimePart
                select mimeEntry;
            var allNames = from mimePart in source.Cast<MimePart>()
                where mimePart.FileName != null && mimePart.FileName.EndsWith(".csv")
                select mimePart.FileName.Substring(0, mimePart.FileName.Length - ".csv".Length);
            // Names are checked as prefix plus camera name against the stored file names without
            // their extension.
            var text = UniqueNameGenerator.GenerateUniqueName($"{_fileNamePrefix} {csvReport.CameraName}", allNames, " ({0})");
            var text2 = $"{text}.csv";
            var mimePart = new MimePart("text", "csv")
            {
                ContentObject = new ContentObject(memoryStream, ContentEncoding.Default),
                ContentDisposition = new ContentDisposition("attachment"),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = text2
            };
            mail.Add(mimePart);
        }
    }

    private void SaveXlsxToMail(List<byte[]> xlsxFiles, ICollection<MimeEntity> mail)
    {
        // XLSX files are numbered from 1 in list order, giving names such as "prefix (1).xlsx" and
        // "prefix (2).xlsx", so they cannot collide within one mail.
        var num = 0;
        foreach (var array in xlsxFiles)
        {
            var memoryStream = new MemoryStream(array)
            {
                Position = 0L
            };
            var text = $"{_fileNamePrefix} ({++num}).xlsx";
            var mimePart = new MimePart("application", "vnd.openxmlformats-officedocument.spreadsheetml.sheet")
            {
                ContentObject = new ContentObject(memoryStream, ContentEncoding.Default),
                ContentDisposition = new ContentDisposition("attachment"),
                ContentTransferEncoding = ContentEncoding.Base64,
                FileName = text
            };
            mail.Add(mimePart);
        }
    }
}
