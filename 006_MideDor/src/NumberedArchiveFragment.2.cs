/// <summary>
/// Archive fragment that carries a fragment number, set only by the constructor, along with the
/// start and end times kept by the base.
/// </summary>
public class NumberedArchiveFragment : Gardalor.IpDevices.Storage.Archive.ArchiveFragment
{
    private uint fragmentNumber;

    public uint FragmentNumber
    {
        get
        {
            return fragmentNumber;
        }
        private set
        {
            fragmentNumber = value;
        }
    }

    public NumberedArchiveFragment(System.DateTime b, System.DateTime c, uint e) : base(b, c)
    {
        FragmentNumber = e;
    }
}
