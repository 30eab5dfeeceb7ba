/// <summary>
/// Pairs a thinning layer with a PointD depth range in days; Disabled combines the disabled layer
/// with PointD.NoneCoords as one shared instance.
/// </summary>
public class ThinningRule
{
    public readonly ThinningLayer Layer;
    public readonly PointD Deepness;

    public ThinningRule(
        ThinningLayer processingDescription,
        PointD deepnessDescription)
    {
        Layer = processingDescription;
        Deepness = deepnessDescription;
    }

    public static readonly ThinningRule Disabled =
        new ThinningRule(
            ThinningLayer.Disabled,
            PointD.NoneCoords);
}
