/*
 * Rebuilds the part links of one frame from motion object descriptions, stamping them with the
 * frame id and the image timestamp, and then keeps only boxes whose height fits the configured
 * perspective model. ReindexFrame is the public entry: it runs the build and filter steps, and on
 * any exception it logs the error and returns null instead of a list.
 */
using System.Collections.Generic;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.Analysis;

public class FrameReindexer
{
    readonly BasePerspectiveInitialiseSettings _perspectiveSettings;

    public FrameReindexer(BasePerspectiveInitialiseSettings perspectiveSettings)
    { _perspectiveSettings = perspectiveSettings; }

    public List<FramePartLink> ReindexFrame(System.Guid frameId, ImageData image, IReadOnlyList<IMotionObjectDescription> descriptions)
    {
        List<FramePartLink> links = null;
        // On failure links stays null, so callers must handle a null result as well as an empty
        // list.
        try { links = ReindexFrameCore(frameId, image, descriptions); }
        catch (System.Exception e) { ErrorLogger.LogError("Ошибка при повторном переиндексировании кадра" + e); }
        return links;
    }

    List<FramePartLink> ReindexFrameCore(System.Guid frameId, ImageData image, IReadOnlyList<IMotionObjectDescription> descriptions)
    {
        var links = new List<FramePartLink>();
        FramePartLinkBuilder.
            AddFramePartLinks(frameId, image.Timestamp, links, descriptions);

        // Passed by ref because filtering swaps in a new list rather than removing items from the
        // built one.
        FilterByPerspective(ref links, image);

        return links;
    }

    void FilterByPerspective(ref List<FramePartLink> links, ImageData image)
    {
        // With no links, no image or no perspective settings the list is returned unchanged, so
        // everything passes when perspective is not configured.
        if (links == null || links.Count == 0 || (object)image == null) { return; }
        if ((object)_perspectiveSettings == null) { return; }
        List<FramePartLink> filtered = new List<FramePartLink>();
        var filter = new PerspectiveModel(_perspectiveSettings);
        foreach (FramePartLink link in links)
        {
            // PositionF is scaled by the image height to get pixel rows, e.g. Top 0.25 and Height
            // 0.5 on a 480-row image give top 120 and height 240.
            int top = (int)System.Math.Round((double)(link.PositionF.Top * image.Height)), height = (int)System.Math.Round((double)(link.PositionF.Height * image.Height));
            if (GeometryChecks.IsHeightConsistent(top, height, 0.9, image.Height, filter, 1.8)) { filtered.Add(link); }
        }
        links = filtered;
    }
}
