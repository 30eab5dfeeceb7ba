/// <summary>
/// Holds one immutable thinning layer setting: whether it is enabled, its layer number and its
/// frame-rate cap. Disabled is one shared instance that is off, with layer 0 and 0 fps.
/// </summary>
public class ThinningLayer
{
    public readonly bool IsEnabled;
    public readonly int Layer;
    public readonly double RequiredFps;

    private ThinningLayer()
    {
    }

    public ThinningLayer(bool layerEnabled, int layerNumber, double requiredFps)
    {
        IsEnabled = layerEnabled;
        Layer = layerNumber;
        RequiredFps = requiredFps;
    }

    public static readonly ThinningLayer Disabled =
        new ThinningLayer(layerEnabled: false, layerNumber: 0, requiredFps: 0.0);
}
