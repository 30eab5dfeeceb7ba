// HttpDownloader, as the 006 MJPEG-by-JPEG drivers name it (Download(WebRequest): one picture read whole into a
// ByteDataChunk, HttpFileDownloaderException on failure), is 003's built ContentDownloader (Program.cs), which does that.
global using HttpDownloader = ContentDownloader;
