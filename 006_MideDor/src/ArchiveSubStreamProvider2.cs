/*
 * Archive sub-stream provider that keeps the PsiaArchiveStream behaviour but takes its stream info
 * from an IsapiChannelProvider with no CGI executor, so lookups use ISAPI addresses.
 */
using ArchiveStreamInfoProviderBase = PsiaArchiveStream;
internal class ArchiveSubStreamProvider2 : ArchiveStreamInfoProviderBase {
    public ArchiveSubStreamProvider2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams) {
    }
    protected override PsiaChannelProvider CreateStreamInfo() {
        return new IsapiChannelProvider(base.ConParams, null);
    }
}
