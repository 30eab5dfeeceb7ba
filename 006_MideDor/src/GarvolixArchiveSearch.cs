/*
 * Archive search that differs from its base only by reporting 5.3.5 as the minimum firmware
 * version.
 */
using System;
using Basic.Utils.Cgi;

internal class GarvolixArchiveSearch : VideoMotionArchiveSearch
{
    private readonly System.Version _minRstpProtocolVersion = new System.Version("5.3.5");

    public GarvolixArchiveSearch(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
    {
    }

    protected override System.Version MinimumFirmwareVersion
    {
        get { return _minRstpProtocolVersion; }
    }

}
