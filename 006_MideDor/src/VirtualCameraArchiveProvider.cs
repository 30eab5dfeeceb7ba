using System;
using System.Collections.Generic;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// внедряется в <see cref="_2gG8zobUGGRNiesmKjf0O5aHROc"/>
/// </summary>
class VirtualCameraArchiveProvider : ArchiveFragmentProvider
{
    private readonly SubStreamParameters[] _subParameters;

    /// <summary>
    /// Archive listings come from the calculator using the first substream's AdditionalParams. At
    /// least one substream is required.
    /// </summary>
    public VirtualCameraArchiveProvider(ConnectionParameters conParams, SubStreamParameters[] subParameters)
        : base(conParams)
    {
        _subParameters = subParameters;
    }

    public override List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime)
    {
        // возващаю размечанный архив. он может приходить с камеры в любом формате и фильтроваться тут
        return ArchiveFragmentCalculator.BuildArchiveFragments(startTime, endTime, _subParameters[0].AdditionalParams);
    }
}
