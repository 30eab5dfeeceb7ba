/*
 * Wraps a rectangle as an object topology and offers a shared instance built from Rect.Empty.
 */
using System.Windows;

#pragma warning disable 1635
#pragma warning disable 1634

public class RectTopology : ObjectTopology
{
    public RectTopology(Rect topology)
        : base(topology)
    {
    }

    public static readonly RectTopology Empty = new RectTopology(Rect.Empty);
}
