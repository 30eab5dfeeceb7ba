using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Basic.Device.Storage.SD;
using Basic.Parsing.ContentLevel.Wav;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // FileDownloadPipeline, the download of a camera's recorded files, against a stand-in SD card served over HTTP on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class FileDownloadPipelineTests
    {
        // A camera's SD card over HTTP: the downloader lists the recordings after a time and fetches each file.
        private class SdCardDownloader : FileDownloadPipeline
        {
            private readonly string _baseUrl;
            private readonly List<RemoteFileInfo> _files;

            public SdCardDownloader(string baseUrl, List<RemoteFileInfo> files)
            {
                _baseUrl = baseUrl;
                _files = files;
            }

            protected override int GetChunkCount() => 1; // megabytes (the product's downloaders give 60)

            protected override WebResponse OpenDownload(RemoteFileInfo fileInfo) => WebRequest.Create(_baseUrl + fileInfo.FileName).GetResponse();

            protected override List<RemoteFileInfo> GetFilesSince(DateTime since) => _files.Where(f => f.StartTime >= since).ToList();
        }

        [Fact]
        public void ArchiveDownloadPipelineHandsOutTheCardsFilesInOrderAndThenSaysNoMoreFiles()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "file-download-pipeline-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var card = new HttpListener();
            card.Prefixes.Add("http://127.0.0.1:" + port + "/");
            card.Start();
            var served = new List<string>();
            var server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = card.GetContext();
                        lock (served) served.Add(context.Request.Url.AbsolutePath);
                        var body = System.Text.Encoding.ASCII.GetBytes("recording " + context.Request.Url.AbsolutePath);
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { } // the listener was stopped
            });
            server.IsBackground = true;
            server.Start();
            var start = new DateTime(2024, 5, 1, 10, 0, 0);
            var downloader = new SdCardDownloader("http://127.0.0.1:" + port + "/sd/", new List<RemoteFileInfo>
            {
                new RemoteFileInfo(start, start.AddMinutes(1), "0001.mp4"),
                new RemoteFileInfo(start.AddMinutes(1), start.AddMinutes(2), "0002.mp4", 18),
            });
            try
            {
                downloader.Start(start);
                var contents = new List<string>();
                DownloadedFile file;
                while (downloader.GetNextFile(10000, out file) == DownloadStatus.Success)
                {
                    using (file)
                        contents.Add(file.Info.FileName + ": " + System.Text.Encoding.ASCII.GetString(file.Content.Buffer, file.Content.Offset, file.Content.Length));
                }

                Assert.Equal(new[] { "0001.mp4: recording /sd/0001.mp4", "0002.mp4: recording /sd/0002.mp4" }, contents);
                Assert.Equal(new[] { "/sd/0001.mp4", "/sd/0002.mp4" }, served);
            }
            finally
            {
                downloader.Stop();
                card.Stop();
                server.Join(5000);
            }
            Assert.False(server.IsAlive);
        }
    }
}
