/// <summary>
/// Hands out one lazily created FeatureSearch for every call and a new IntegralImageScanner per
/// request.
/// </summary>
public class ScannerFactory : IProcessingContext
{
    FeatureSearch search;

    public IObjectList GetObjectList()
    {
        return search == null ? search = new FeatureSearch() : search;
    }

    public IFrameProcessor GetFrameProcessor()
    {
        return new IntegralImageScanner();
    }
}
