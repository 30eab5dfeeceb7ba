/// <summary>
/// Public mutable fields hold a profile, an on/off flag, size and aspect-ratio bounds defaulting to
/// 0.01–1.0, and a new zone.
/// </summary>
public class DetectionSettings
{
    public PerspectiveModel Profile;
    public bool IsEnabled;
    public float MinSizeRatio = 0.01f;
    public float MaxSizeRatio = 1.0f;
    public float MinAspectRatio = 0.01f;
    public float MaxAspectRatio = 1.0f;

    public GUISDK.ZoneBase DetectionZone = new GUISDK.ZoneBase();
}
