using Gardalor.RealTimeFrameProviding;

class ArchiveRtspFrameProvider : AlternateSubStream
{
    private readonly ConnectionDeviceBase _messagingProtocol;

    public ArchiveRtspFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        this._messagingProtocol = new ConnectionDeviceBase(conParams);
    }

    protected override ConnectionDeviceBase _messagingProt
    {
        get
        {
            return this._messagingProtocol;
        }
    }
}
