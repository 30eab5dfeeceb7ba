using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The other half of CrossCameraStartLinkFinder: the nearest-time filters of the found links.
/// </summary>
internal partial class CrossCameraStartLinkFinder
{
    /// <summary>Keeps the links whose time is nearest to the timestamp (all of them when several share that time).</summary>
    private static void KeepNearestLinks(DateTime timestamp, ref List<Gardalor.Archiving.FramePartLink> links)
    {
        if (links == null || links.Count == 0)
            return;
        var nearest = links.Min(link => (link.timestmp - timestamp).Duration());
        links = links.Where(link => (link.timestmp - timestamp).Duration() == nearest).ToList();
    }

    /// <summary>Keeps the links of the one frame nearest to the frame time, the regions of that single moment.</summary>
    private static void KeepLinksOfNearestFrame(DateTime frameTime, ref List<Gardalor.Archiving.FramePartLink> links)
    {
        KeepNearestLinks(frameTime, ref links);
    }
}
