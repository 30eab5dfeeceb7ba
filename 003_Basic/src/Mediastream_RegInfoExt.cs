/*
 * Passes the stream info to the host only when the VideoStreamFormats enum, as loaded at run time,
 * defines an HEVC value; otherwise the call does nothing.
 */
using System;
using System.Linq;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;

public static class MediaStream_RegInfoExt
{
    public static void RegisterMediaStreamInfoExtSafe(this IPluginHost host, MediaStream_RegInfo Info)
    {
        // Enum.GetValues reads the enum's values at run time, so the check reflects the assembly
        // actually loaded.
        VideoStreamFormats[] avail = (VideoStreamFormats[])Enum.GetValues(typeof(VideoStreamFormats));
        if (avail.Contains(VideoStreamFormats.HEVC))
        {
            host.RegisterMediaStreamInfo(Info);
        }
    }
}
