/// <summary>
/// Supplies archive fragment lists for a device connection by passing each request straight to an
/// ArchiveFragmentLoader built from the same connection parameters; nothing is filtered or cached
/// here.
/// </summary>
internal class ArchiveFragmentProvider : ArchiveProviderBase
    {
        private readonly ArchiveFragmentLoader fragmentLoader;

        public ArchiveFragmentProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
        {
            fragmentLoader = new ArchiveFragmentLoader(conParams);
        }

        public override System.Collections.Generic.List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(System.DateTime begin, System.DateTime end)
        {
            return fragmentLoader.GetArchiveFragments(begin, end);
        }
    }
