using System;
using Basic.Utils.Cgi;

internal class GarvolixArchiveSearch : VideoMotionArchiveSearch
{
    private readonly Version _minRstpProtocolVersion = new Version("5.3.5");

    public GarvolixArchiveSearch(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
    {
    }

    protected override Version MinimumFirmwareVersion
    {
        get { return _minRstpProtocolVersion; }
    }

}
