/*
 * Builds the RTSP stack and owns its lifetime. The constructor creates one ChannelAccessProvider
 * and shares it with the service, the authorizer and the server, and it passes the same timeout to
 * both the service and the server. Start starts the server, and Dispose releases the server and
 * then the service.
 */
using System;
using Gardalor.Config;

public class RtspListener : IDisposable {
	readonly RtspServer _mListeningThread;
    readonly IFrameReader _rtspService;
	public RtspListener(ArchiveFramesReceiverFabric archiveFramesReceiverFabric, FrameDecodingService frameDecodingService,
        IAuthorizator authorizator, IChannelsConfigReader channelsConfigReader, bool isMjpegAllowed, int tcpPort = 554,
        int timeoutMs = 60000) {

		// Only these two arguments are null-checked; the authorizator and the channels config
		// reader are passed on as given.
		if (archiveFramesReceiverFabric == null)
            throw new ArgumentNullException("archiveFramesReceiverFabric");
		if (frameDecodingService == null)
            throw new ArgumentNullException("frameDecodingService");
        var asCfg = new ChannelAccessProvider(isMjpegAllowed, authorizator, channelsConfigReader);
        _rtspService = new RtspService(timeoutMs, asCfg, archiveFramesReceiverFabric, frameDecodingService);
        var asAccessResolver = new RtspAuthorizer(asCfg);
        var fragmentProvider = new ArchiveFragmentProvider();
        _mListeningThread = new RtspServer(_rtspService, fragmentProvider, asAccessResolver, asCfg, tcpPort, timeoutMs);
    }

	public void Dispose() {
		_mListeningThread.Dispose();
        _rtspService.Dispose();
	}

	public void Start() {
		_mListeningThread.Start();
	}
}
