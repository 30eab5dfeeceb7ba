/// <summary>
/// Pairs a thinning layer with its deepness span; Default uses the disabled layer and a zero span.
/// </summary>
public class ThinningRule
{
    public ThinningRule(ThinningLayer a, Point2D b)
    {
        Layer = a;

        Deepness = b;
    }

    public readonly ThinningLayer Layer;

    public readonly Point2D Deepness;

    public static readonly ThinningRule Default = new ThinningRule(ThinningLayer.Disabled, Point2D.Zero);
}
