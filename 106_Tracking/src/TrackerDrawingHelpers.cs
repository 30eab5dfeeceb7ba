/*
 * Converts trajectory nodes from relative coordinates to interface coordinates, chooses the pen
 * for drawing a trajectory, and merges an updated trajectory into a list by id. Rectangles are
 * clipped to the unit square before conversion, while points are converted without clipping.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Gardalor.Analysis.TrackerNS;
using CommonTools.Algorithms.Tracking;
using GUISDK.Themes;
using Localization;
using Tracking.Common;
using SizeF = System.Drawing.SizeF;

internal static class TrackerDrawingHelpers
{
    public static Rect ToInterfaceRect(TrajectoryNode node, double width, double height)
    {
        var unitRect = new Rect() { X = 0, Y = 0, Width = 1, Height = 1 };
        // Clipping to the 0..1 square keeps boxes that extend past the frame inside it; for
        // example X 0.8 with width 0.4 becomes X 0.8 with width 0.2.
        var clipped = Rect.Intersect(node.ObjRect, unitRect);
        // A box lying wholly outside the frame yields Rect.Empty, which callers must check for
        // before drawing.
        if (clipped.IsEmpty) return Rect.Empty;
        return new Rect()
        {
            X = EventAlertCrdConvertor.ConvertRelToIfaceCrd(clipped.Left, width),
            Y = EventAlertCrdConvertor.ConvertRelToIfaceCrd(clipped.Top, height),
            Width = EventAlertCrdConvertor.ConvertRelToIfaceCrd(clipped.Width, width),
            Height = EventAlertCrdConvertor.ConvertRelToIfaceCrd(clipped.Height, height)
        };
    }

    /// <summary>
    /// Unlike ToInterfaceRect, this does not clip, so a point outside 0..1 maps outside the
    /// interface area.
    /// </summary>
    public static Point ToInterfacePoint(TrajectoryNode node, double width, double height)
    {
        return new Point()
        {
            X = EventAlertCrdConvertor.ConvertRelToIfaceCrd(node.ObjPoint.X, width),
            Y = EventAlertCrdConvertor.ConvertRelToIfaceCrd(node.ObjPoint.Y, height)
        };
    }

    internal static Point ScalePoint(Point point, double scaleX, double scaleY)
    {
        return new Point() { X = point.X * scaleX, Y = point.Y * scaleY };
    }

    private static readonly Pen HighlightedDashedPen = new Pen(StyleDictionary.OrangeBrush, 2.0) { DashStyle = DashStyles.Dash };
    private static readonly Pen HighlightedSolidPen = new Pen(StyleDictionary.OrangeBrush, 2.0);
    private static readonly Pen NormalDashedPen = new Pen(StyleDictionary.LightBrush, 1.0) { DashStyle = DashStyles.Dash };
    private static readonly Pen NormalSolidPen = new Pen(StyleDictionary.LightBrush, 1.0);

    /// <summary>
    /// Highlighted trajectories get the 2-unit orange pens and the rest get the 1-unit light pens;
    /// solid selects the undashed variant.
    /// </summary>
    public static Pen GetTrajectoryPen(bool highlighted, bool solid)
    {
        if (highlighted) return solid ? HighlightedSolidPen : HighlightedDashedPen;
        else return solid ? NormalSolidPen : NormalDashedPen;
    }

    /// <summary>
    /// Only the first entry with a matching Id is replaced, and it keeps its position; if no entry
    /// matches, the trajectory is appended at the end.
    /// </summary>
    internal static void UpsertTrajectory(Trajectory trajectory, List<Trajectory> trajectories)
    {
        bool replaced = false;

        for (int i = 0; i < trajectories.Count; i++)
        {
            if (trajectories[i].Id != trajectory.Id)
                continue;
            trajectories[i] = trajectory;
            replaced = true;
            break;
        }

        if (!replaced) trajectories.Add(trajectory);
    }
}
