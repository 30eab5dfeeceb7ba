/*
 * Assembles the RTSP server. The constructor builds a config provider from the MJPEG flag, the
 * authorizator and the channel reader. It wraps that provider, the archive fabric and the decoding
 * service in a RtspSourceStorage, and gives that storage to a RtspServer on the given TCP port.
 * Start and Dispose forward to that server.
 */
using System;
using Gardalor.Config;

public class RtspServerHost : IDisposable
{
    readonly RtspServer _server;
    readonly FrameDecodingService _frameDecodingService;

    public RtspServerHost(ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
        FrameDecodingService frameDecodingService,
        IAuthorizator authorizator,
        IChannelsConfigReader channelsConfigReader,
        bool isMjpegAllowed,
        int tcpPort = 554, int timeoutMs = 30*1000)
    {
        if (archiveFramesReceiverFabric == null) throw new ArgumentNullException("archiveFramesReceiverFabric");
        if (frameDecodingService == null) throw new ArgumentNullException("frameDecodingService");

        _frameDecodingService = frameDecodingService;
        var rtspServerConfigsProvider = new RtspServerConfigsProvider(isMjpegAllowed, authorizator, channelsConfigReader);
        // The same timeoutMs goes to both the storage and the server.
        var source = new RtspSourceStorage(timeoutMs, rtspServerConfigsProvider, archiveFramesReceiverFabric, _frameDecodingService);
        _server = new RtspServer(source, tcpPort, timeoutMs);
    }

    public void Dispose()
    {
        _server.Dispose();
    }

    public void Start()
    {
        _server.Start();
    }
};
