/*
 * Writes a scheduled report result to disk under the folder given in the send settings. SendAsync
 * stores the result in a field, looks up a name for the analyst id and builds an extensionless
 * base path from the folder, that name and the current time. SaveFile then picks one writer by the
 * result's report type. Each writer casts the stored field to its concrete result type and logs
 * and returns if the cast fails, so SendAsync must set the field before any writer runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.ReportResults;
using SysDI = System.Drawing.Imaging;

internal class FileScheduledReportSender : IScheduledReportSender<FileScheduledReportSettingsForSend>
{
    /// <summary>
    /// Set by SendAsync and read by every writer; it holds the result of the latest send.
    /// </summary>
    private IScheduledReportResult _reportResult;


    public async Task SendAsync(
        IScheduledReportResult report,
        FileScheduledReportSettingsForSend settingsForSend,
        CancellationToken token)
    {
        _reportResult = report;

        var analyticsSettings = settingsForSend.AnalystId;
        var analyticsTypes = AnalystNameLookup.GetNamesById(AnalystSource.GetAll());
        // An unknown id is only logged: sending goes on with an empty name, so the file name
        // starts with "_" followed by the time stamp.
        var result = analyticsTypes.ContainsKey(analyticsSettings);

        if (!result)
            LoggerFactory.ReportError(
                $"3401E189-EA2B-42CE-9799-23F223FDE48C, Getting name of analytic with id {analyticsSettings} was failed");

        var analyticTypeName = result ? analyticsTypes[analyticsSettings] : string.Empty;

        // Example: folder C:\r and name X give "C:\r\X_<time>". No extension is added here; each
        // writer appends its own.
        var fileName =
            $"{settingsForSend.FilePath}\\{analyticTypeName}_{DateTime.Now.ToString(DateFormats.TimeFormat)}";

        await SaveFile(fileName, token);
    }


    private async Task SaveFile(string fileName, CancellationToken token)
    {
        var messageType = _reportResult.ReportType;

        // A report type outside these four cases writes nothing and logs nothing.
        switch (messageType)
        {
            case ScheduledReportType.Xlsx:
                await SaveXlsx(fileName, token);
                break;

            case ScheduledReportType.Html:
                await SaveHtml(fileName, token);
                break;

            case ScheduledReportType.Csv:
                await SaveCsv(fileName, token);
                break;

            case ScheduledReportType.Chart:
                await SaveChart(fileName, token);
                break;
        }
    }


    private async Task SaveCsv(string fileName, CancellationToken token)
    {
        var messageType = _reportResult as CsvReportResult;

        if (messageType is null)
        {
            LoggerFactory.ReportError("9EA52E34-8AAE-49D3-8F62-D0DEE465DDAD, Error while cast reports result to csv");
            return;
        }

        var names = new List<string>();

        foreach (var report in messageType.CsvReports)
        {
            token.ThrowIfCancellationRequested();

            // The name is made unique against the names already used in this call, with " ({0})"
            // as the suffix format.
            var cameraName = UniqueNameGenerator.GenerateUniqueName(report.CameraName, names, " ({0})");
            // Each run of characters not allowed in Windows file names becomes one "_", e.g.
            // "Cam:1/2" becomes "Cam_1_2".
            var pattern = new Regex("[\\\\/:*?\"<>|]+");
            var safeName = pattern.Replace(cameraName, "_");

            var path = $"{fileName} {safeName}.csv";

            names.Add(cameraName);

            // StreamWriter opened on a path overwrites an existing file and writes UTF-8.
            using (var writer = new StreamWriter(path))
                await writer.WriteAsync(report.CsvString);
        }
    }


    private async Task SaveChart(string fileName, CancellationToken token)
    {
        var messageType = _reportResult as ChartReportResult;

        if (messageType is null)
        {
            LoggerFactory.ReportError("D5BB4558-A9ED-4CC2-A730-C8B4AB421114, Error while cast reports result to HTML charts");
            return;
        }

        var path = $"{fileName}.html";

        var index = 0;
        var imgsTags = string.Empty;

        foreach (var chart in messageType.Charts)
        {
            // The index is incremented before use, so images are numbered from 1, and each tag
            // points to its PNG by an absolute file URI.
            imgsTags += $"{chart.GetTitle()} <img src=\"file:///{fileName}\\{++index}.png\" /><br>";

            // The extensionless base path doubles as the image folder that sits beside the .html
            // file.
            if (!Directory.Exists(fileName))
                Directory.CreateDirectory(fileName);

            // CreateNew throws if the PNG already exists, e.g. when a folder with the same time
            // stamp is left from an earlier run.
            using (var fs = new FileStream($"{fileName}\\{index}.png", FileMode.CreateNew))
                BitmapFactory.CreateBitmap(chart.GetSize().Width, chart.GetSize().Height, chart.GetImage()).Save(fs, SysDI.ImageFormat.Png);
        }

        var resultedHtml = $"<html><head><meta charset=\"utf-8\"></head><body>{messageType.ResultSummary}<br>{imgsTags}</body></html>";
        var htmlBytes = Encoding.UTF8.GetBytes(resultedHtml);

        // CreateNew makes the write fail with an IOException if the .html file already exists.
        using (var fs = new FileStream(path, FileMode.CreateNew))
            await fs.WriteAsync(htmlBytes, 0, htmlBytes.Length, token);
    }


    private async Task SaveHtml(string fileName, CancellationToken token)
    {
        var messageType = _reportResult as HtmlTableReportResult;

        if (messageType is null)
        {
            LoggerFactory.ReportError("FC67B5A5-188B-4FD5-B94E-83016A4AB184, Error while cast reports result to HTML table");
            return;
        }

        var path = $"{fileName}.html";

        // The fragments are joined with no separator and placed after the summary.
        var string1 = string.Join(string.Empty, messageType.HtmlFormattedStrings);
        var string3 =
            $"<html><head><meta charset=\"utf-8\"></head><body>{messageType.ResultSummary}{string1}</body></html>";

        var htmlBytes = Encoding.UTF8.GetBytes(string3);

        using (var fs = new FileStream(path, FileMode.CreateNew))
            await fs.WriteAsync(htmlBytes, 0, htmlBytes.Length, token);
    }


    private async Task SaveXlsx(string fileName, CancellationToken token)
    {
        var messageType = _reportResult as XlsxReportResult;

        if (messageType is null)
        {
            LoggerFactory.ReportError("8CA13B6F-F145-4084-B7ED-2E900CD9938C, Error while cast reports result to xlsx");
            return;
        }

        var names = new List<string>();

        foreach (var report in messageType.XlsxBytes)
        {
            token.ThrowIfCancellationRequested();

            // The first workbook takes the bare base name and later ones get a suffix. The name is
            // stored without ".xlsx" so that the next call compares like with like.
            var path = UniqueNameGenerator.GenerateUniqueName(fileName, names, " ({0})") + ".xlsx";
            names.Add(path.Substring(0, path.Length - ".xlsx".Length));

            // CreateNew throws rather than overwrite an existing workbook.
            using (var fs = new FileStream(path, FileMode.CreateNew))
                await fs.WriteAsync(report, 0, report.Length, token);
        }
    }
}
