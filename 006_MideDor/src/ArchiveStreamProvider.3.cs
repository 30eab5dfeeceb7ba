/*
 * Joins this camera's archive pieces for the frame-providing framework. It reports support for
 * fragmented archives, and from one set of connection parameters it creates the archive source,
 * the fragment provider, default PTZ support and the frame decoding.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveStreamProvider : FragmentProviderBase
{
  public static readonly double[]
    ZoomFactors = {0.25, 0.5, 1, 2};

  public ArchiveStreamProvider(ConnectionParameters conParams,
    ArchiveSubStreamParameters subParams)
    : base(conParams, subParams)
  {
  }

  protected override bool SupportsFragmentedArchive()
  {
    return true;
  }

  public override ArchiveSourceBase CreateArchiveSource()
  {
    return new ArchiveSource(conParams);
  }

  protected override ArchiveFragmentProviderBase CreateFragmentProvider()
  {
    return new ArchiveFragmentProvider(conParams);
  }

  protected override PtzSupport CreatePtzSupport()
  {
    return new DefaultPtzSupport();
  }

  protected override DecodedFrame DecodeReferencedBytes(IReferencedBytes bytes)
  {
    return ReferencedBytesDecoder.Decode(bytes);
  }
}
