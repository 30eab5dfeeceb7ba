/// <summary>
/// Plain holder of five uint parts (Major, Minor, Build, Revision and Flags), each 0 until set.
/// </summary>
public class Version
{
    private uint _revision;

    private uint _major;

    private uint _flags;

    private uint _build;

    private uint _minor;

    public Version()
    {
    }

    /// <summary>
    /// Sets only Major, Minor and Build, so Revision and Flags stay 0.
    /// </summary>
    public Version(uint major, uint minor, uint build)
    {
        Major = major;
        Minor = minor;
        Build = build;
    }

    public uint Revision
    {
        get
        {
            return (uint)_revision;
        }

        set
        {
            _revision = value;
        }
    }

    public uint Major
    {
        get
        {
            return (uint)_major;
        }

        set
        {
            _major = value;
        }
    }

    public uint Flags
    {
        get
        {
            return (uint)_flags;
        }

        set
        {
            _flags = value;
        }
    }

    public uint Build
    {
        get
        {
            return (uint)_build;
        }

        set
        {
            _build = value;
        }
    }

    public uint Minor
    {
        get
        {
            return (uint)_minor;
        }

        set
        {
            _minor = value;
        }
    }
}
