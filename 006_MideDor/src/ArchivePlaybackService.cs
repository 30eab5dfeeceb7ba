/*
 * Fills in the playback parameters the base archive stream asks for: a speed string, plus fresh
 * ISAPI connection and archive search helpers, each built from the same connection parameters.
 */
using System;
using System.Globalization;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;
using MideDor.DevCon.PSIA;
using MideDor.DevCon.PSIA.Archive;

/// <summary>
/// Провайдер используется для подключения к камере по ISAPI, либо для подключения через VeldeDor NVR, либо для подключения к камере напрямую!!!!!!!
/// </summary>
internal class ArchivePlaybackService : ArchiveStreamBase
{
    public ArchivePlaybackService(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
    }
    protected override string GetPlaybackSpeedParam()
    {
        for (var i = 0; i < ArchiveStreamBase.AVAILABLE_SPEEDS.Length; i++)
        {
            // Speeds are compared with a 0.001 tolerance, so a requested 2.0004 matches 2 and is
            // sent as "2.000"; en-US formatting keeps a dot as the decimal separator whatever the
            // system culture.
            if (Math.Abs(ArchiveSubParams.Speed - ArchiveStreamBase.AVAILABLE_SPEEDS[i]) < 0.001)
            {
                return ArchiveStreamBase.AVAILABLE_SPEEDS[i].ToString("F3", CultureInfo.GetCultureInfo("en-US"));
            }
        }

        // A speed not in the list falls back to normal speed instead of failing.
        return "1.000";
    }

    protected override PSIA_ISAPI_IpDeviceConnectionHelper CreateConnectionHelper()
    {
        return new IsapiConnectionHelper(conParams, null);
    }

    protected override ArchiveSearchBase _GetArchiveHelper()
    {
        return new ArchiveSearchHelper(conParams);
    }
}
