/// <summary>
/// The centre of the pixels of one base colour within a cluster (ColorCluster.ColorSpotCenters).
/// </summary>
public struct cSpotClr
{
    public double X;
    public double Y;
}
