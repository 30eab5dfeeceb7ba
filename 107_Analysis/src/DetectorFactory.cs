/// <summary>
/// Lazily creates one shared DisposableClassifier as the region collection and returns a fresh
/// CascadeDetector for each frame.
/// </summary>
public class DetectorFactory : IFrameSource
{
    private DisposableClassifier classifier;

    public IRegionCollection GetRegions()
    {
        return classifier ?? (classifier = new DisposableClassifier());
    }

    public IFrameRegionProcessor GetFrame()
    {
        return new CascadeDetector();
    }
}
