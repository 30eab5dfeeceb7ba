/*
 * Handles the "downloadarchivefile" request by exporting one camera's archive between two times to
 * an MP4 stream and sending it as a file attachment. HandleRequest first checks that archive
 * fragments exist in the period, then builds an ArchiveFileExporter over an ArchiveChannelContext,
 * and TryExportArchive produces the stream from the channel's configuration.
 * SendStreamFileToRespose copies the stream to the HTTP response in fixed-size blocks with a known
 * content length. Every failure is raised as ChannelUnavailableException and becomes a JSON error
 * through the base class.
 */
using System;
using System.IO;
using System.Linq;
using Gardalor.Archiving;
using ArchiveChannelInfo = Gardalor.Archiving.ArchiveExport.ArchiveChannelInfo;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

[RawRequestProcessorRegInfo(RequestName = "downloadarchivefile", NeedAuth = false, RequestProcessorType = typeof(DownloadArchiveFileProcessor))]
class DownloadArchiveFileProcessor : DortevikRequestProcessorBase
{
    private readonly IMultiServerConfigReader _multiServerConfigReader;
    private readonly IChannelsConfigReader _channelsConfigReader;
    private readonly FrameDecodingService _frameDecodingService;
    private readonly ArchiveScheduler _systemServer;
    private readonly PlatformServices _platformServices;

    public DownloadArchiveFileProcessor(IChannelsConfigReader channelsConfigReader,
        FrameDecodingService frameDecodingService,
        IMultiServerConfigReader multiServerConfigReader,
        PlatformServicesProvider platformServicesProvider,
        IVideoServerProvider videoServerProvider,
        IServerSettingsCache serverSettingsCache,
        ILicenseParametersReader licenseParametersReader) : base(serverSettingsCache, licenseParametersReader)
    {
        _channelsConfigReader = channelsConfigReader;
        _frameDecodingService = frameDecodingService;
        _multiServerConfigReader = multiServerConfigReader;
        var msServer = videoServerProvider.ArchiveReader;
        _systemServer = new ArchiveService(msServer);
        _platformServices = platformServicesProvider.GetPlatformServices();
    }

    protected override void HandleRequest()
    {
        var cameraId = ReadCameraId();
        var fromDateTime = ReadDateTimeParameter("fromdatetime");
        var toDateTime = ReadDateTimeParameter("todatetime");

        // Any() stops at the first fragment, so this only checks that some archive exists in the
        // period.
        var existingArchive = ArchiveFragmentLoader.EnumerateArchiveFragments(cameraId, fromDateTime, toDateTime).Any();

        if (!existingArchive)
        {
            // Both times were converted to UTC when read, so ToLocalTime shows them in the
            // server's local zone.
            throw new ChannelUnavailableException($"Archive was not found for period {fromDateTime.ToLocalTime():yyyy-MM-ddTHH:mm:ss} - " +
                $"{toDateTime.ToLocalTime():yyyy-MM-ddTHH:mm:ss}");
        }

        var realtimeChannelsProvider =
            new ArchiveChannelContext(_systemServer, _channelsConfigReader, _multiServerConfigReader, (User)null);

        using (var archiveProvider = new ArchiveFileExporter(_frameDecodingService, realtimeChannelsProvider))
        {
            Stream archiveStream;

            if (!TryExportArchive(archiveProvider, cameraId, fromDateTime, toDateTime, out archiveStream))
            {
                throw new ChannelUnavailableException("Couldn't export archive interval");
            }

            // The values are still UTC here, so the file name shows UTC times, unlike the error
            // message above.
            var outputFileName = $"{fromDateTime:dd-MM-yyyy_HH:mm:ss}-{toDateTime:dd-MM-yyyy_HH:mm:ss}.mp4";

            // The stream is disposed after sending and before the exporter that produced it.
            using (archiveStream)
            {
                SendStreamFileToRespose(archiveStream, outputFileName);
            }
        }
    }

    private bool TryExportArchive(ArchiveFileExporter archiveProvider, Guid cameraId,
        DateTime fromDateTime, DateTime toDateTime, out Stream archiveStream)
    {
        // FindChannelConfig is dereferenced directly, so an unknown camera id fails here with a
        // non-ChannelUnavailableException error rather than a JSON error.
        var tyriedSecChannel = _channelsConfigReader.FindChannelConfig(cameraId).ChDef;
        var archiveChannelType = new ArchiveChannelInfo(tyriedSecChannel.Id, tyriedSecChannel.Name, false,
            RotationModes.None, tyriedSecChannel.DevTypeId, false);

        archiveStream = archiveProvider.ExportToStream(archiveChannelType, false, fromDateTime, toDateTime,
            30d, false);

        // A null stream is the only failure signal; HandleRequest turns it into an error response.
        return archiveStream != null;
    }

    private void SendStreamFileToRespose(Stream exportedData, string outputFileName)
    {
        using (var channelWriter = _platformServices.CreateChannelWriter(HttpResponse.OutputStream, 5, 0))
        {
            // Length is read up front so the response can be sent unchunked with an exact size,
            // which needs a stream that reports its length.
            HttpResponse.ContentLength64 = exportedData.Length;
            HttpResponse.SendChunked = false;
            HttpResponse.AddHeader("Content-disposition", "attachment; filename=" + outputFileName);

            // Each read moves up to 2 MiB into the writer; a 5 MiB export takes three writes of 2,
            // 2 and 1 MiB.
            var buffer = new byte[1024 * 1024 * 2];

            var read = exportedData.Read(buffer, 0, buffer.Length);

            // Read returning 0 marks the end of the stream and ends the copy.
            while (read > 0)
            {
                channelWriter.Write(buffer, 0, read, true);
                read = exportedData.Read(buffer, 0, buffer.Length);
            }
        }
    }
}
