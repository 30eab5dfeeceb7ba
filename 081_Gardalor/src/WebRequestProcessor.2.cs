/*
 * Serves static files from the application's "Web" folder under the "/web/" request path without
 * requiring auth. The file path is taken from the raw URL after "/web/", unescaped, resolved to a
 * full path and checked to lie within the Web folder. A missing file, empty path or path outside
 * the folder gets the default page instead. Files with a known extension get a content type and
 * one-month private cache headers, and every file is streamed in 256 KiB blocks with its exact
 * length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors.Versions;

[RawRequestProcessorRegInfo(
    RequestName = "web",
    RequestProcessorType = typeof(WebRequestProcessor),
    NeedAuth = false
)]
internal class WebRequestProcessor : RequestProcessorBase
{
    /// <summary>
    /// File types that are allowed to be cached for a month
    /// </summary>
    private static readonly Dictionary<string, string> ContentTypes = new()
    {
        { ".html", "text/html" },
        { ".htm", "text/html" },
        { ".css", "text/css" },
        { ".xml", "application/xml" },
        { ".js", "text/javascript" },
        { ".png", "image/png" },
        { ".ico", "image/x-icon" },
        { ".swf", "application/x-shockwave-flash" },
        { ".xap", "application/x-silverlight-app" },
        { ".zip", "application/zip" }
    };

    private readonly PlatformServicesProvider _platformServicesProvider;

    /// <summary>
    /// Walks from the target file's directory up through each parent and compares full names with
    /// the containing directory's, as exact strings. For example, with root /app/Web, a target of
    /// /app/x.txt yields /app then /, neither of which matches, so the result is false.
    /// </summary>
    private static bool IsPathInside(string pathToBeContaining, string pathToBeEmbedded)
    {
        var targetContainingDir = new DirectoryInfo(pathToBeContaining);
        var targetEmbeddedDir = Path.GetDirectoryName(pathToBeEmbedded);
        if (string.IsNullOrEmpty(targetEmbeddedDir))
            return false;

        for (var dir = new DirectoryInfo(targetEmbeddedDir); dir != null; dir = dir.Parent)
            if (dir.FullName == targetContainingDir.FullName)
                return true;
        return false;
    }

    public WebRequestProcessor(PlatformServicesProvider platformServicesProvider)
    {
        _platformServicesProvider = platformServicesProvider;
    }

    public override void ProcessRequest()
    {
        try
        {
            var path = GetRequestedFileName(); // извлечь имя файла из URL
            if (string.IsNullOrEmpty(path))
            {
                SendDefaultPage();
                return;
            }

            // Unescaping happens before the full path is built, so encoded ".." segments are
            // resolved by GetFullPath and caught by the containment check.
            path = Uri.UnescapeDataString(path);

            var programRootPath = Path.GetFullPath(Path.Combine(AppPathProvider.GetAppPath(), "Web", path));
            var hasAccess = IsPathInside(
                Path.Combine(AppPathProvider.GetAppPath(), "Web"), programRootPath); // проверка корректности пути
            if (!File.Exists(programRootPath) || !hasAccess)
            {
                SendDefaultPage();
                return;
            }

            HttpRequestContext.InputStream.Close();
            var contentType = GetContentType(programRootPath);
            // Only files with a known extension get cache headers. Any other file is sent with an
            // empty content type and no caching headers.
            if (!string.IsNullOrEmpty(contentType))
                SetMonthCacheHeaders();

            HttpResponse.ContentType = contentType;
            HttpResponse.SendChunked = false;

            using (var stream = _platformServicesProvider.GetWriterFactory().CreateWriter(
                       HttpResponse.OutputStream,
                       5,
                       0
                   ))
            {
                using (var fileStream = new FileStream(programRootPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var buf = new byte[262144];
                    // The length is set from the file and chunking is turned off, so the client
                    // receives an exact Content-Length.
                    HttpResponse.ContentLength64 = fileStream.Length;
                    int read;
                    while ((read = fileStream.Read(buf, 0, 262144)) != 0)
                        if (!stream.Write(buf, 0, read, true))
                            return;
                }
            }
        }
        catch (Exception e)
        {
            LoggerFactory.LogException(e, "Ошибка при обработке /web/ по http");
        }
    }

    private void SetMonthCacheHeaders()
    {
        var date = DateTime.UtcNow.AddMonths(1);
        // The "R" format yields the RFC 1123 date form that HTTP expects in the Expires header.
        var cacheDuration = date.ToString("R");
        HttpResponse.AddHeader("Cache-Control", "private");
        HttpResponse.AddHeader("Expires", cacheDuration);
    }

    private string GetRequestedFileName()
    {
        var res = string.Empty;
        // The prefix comes from this class's own registration attribute, so the parsing follows
        // RequestName.
        var attrs = GetType().GetCustomAttributes(typeof(RawRequestProcessorRegInfoAttribute), true).FirstOrDefault();
        if (attrs is RawRequestProcessorRegInfoAttribute attr)
        {
            // /[ИМЯ_ПРИЛОЖЕНИЯ]/[ИМЯ_ЗАПРОСА_К_ЭТОМУ_ПРИЛОЖЕНИЮ]/[ИМЯ_ФАЙЛА].[РАСШИРЕНИЕ]
            var req = attr.RequestName;
            req = "/" + req + "/"; // /web/
            if (HttpRequestContext.RawUrl.Contains(req))
            {
                var pos = HttpRequestContext.RawUrl.IndexOf(req, StringComparison.InvariantCultureIgnoreCase) + req.Length;
                // Query strings and fragments are cut off, so "/app/web/css/site.css?v=2" yields
                // "css/site.css".
                var pos2 = HttpRequestContext.RawUrl.IndexOfAny(new[] { '?', '#' }, pos);

                if (pos2 < 0)
                {
                    res = HttpRequestContext.RawUrl.Substring(pos);
                }
                else
                {
                    res = HttpRequestContext.RawUrl.Substring(pos, pos2 - pos);
                }
            }
        }

        return res;
    }

    private static string GetContentType(string fileName)
    {
        var result = "";
        var ext = Path.GetExtension(fileName);
        if (!string.IsNullOrEmpty(ext))
        {
            // Extensions are lowercased so that ".PNG" and ".png" map to the same type, and an
            // unknown or missing extension returns an empty string.
            ext = ext.ToLowerInvariant();
            if (ContentTypes.ContainsKey(ext))
                result = ContentTypes[ext];
        }

        return result;
    }
}
