/// <summary>
/// Data holders for profile, tier and level values. ProfileTierLevel stores one layer's settings.
/// ProfileTierLevelSet groups the general entry with per-sub-layer present flags and per-sub-layer
/// entries. No parsing happens here: callers assign every property, and the classes only allocate
/// storage.
/// </summary>
internal class ProfileTierLevel
{
    public int ProfileIdc {
        get => _profileIdc;
        set { _profileIdc = value; }
    }

    public bool TierFlag {
        get => _tierFlag;
        set { _tierFlag = value; }
    }

    public int LevelIdc {
        get => _levelIdc;
        set { _levelIdc = value; }
    }

    public bool[] SubLayerFlags {
        get => _subLayerFlags;
        set { _subLayerFlags = value; }
    }

    public bool ProgressiveSource {
        get => _progressiveSource;
        set { _progressiveSource = value; }
    }

    public bool InterlacedSource {
        get => _interlacedSource;
        set { _interlacedSource = value; }
    }

    public bool NonPackedConstraint {
        get => _nonPackedConstraint;
        set { _nonPackedConstraint = value; }
    }

    public bool FrameOnlyConstraint {
        get => _frameOnlyConstraint;
        set { _frameOnlyConstraint = value; }
    }

    public int ReservedBits {
        get => _reservedBits;
        set { _reservedBits = value; }
    }

    #region Fields

    /// <summary>
    /// The array is allocated with 32 slots up front, so a fresh instance has all flags false.
    /// Callers can index 0..31 without assigning an array first.
    /// </summary>
    private bool[] _subLayerFlags = new bool[32];
    private int _profileIdc;
    private bool _tierFlag;
    private int _levelIdc;
    private bool _progressiveSource;
    private bool _interlacedSource;
    private bool _nonPackedConstraint;
    private bool _frameOnlyConstraint;
    private int _reservedBits;

    #endregion Fields
}

internal class ProfileTierLevelSet
{
    #region Properties

    public ProfileTierLevel General {
        get => _general;
        set { _general = value; }
    }

    public bool[] SubLayerProfilePresent {
        get => _subLayerProfilePresent;
        set { _subLayerProfilePresent = value; }
    }

    public bool[] SubLayerLevelPresent {
        get => _subLayerLevelPresent;
        set { _subLayerLevelPresent = value; }
    }

    public ProfileTierLevel[] SubLayers {
        get => _subLayers;
        set { _subLayers = value; }
    }

    #endregion Properties

    #region Fields

    private ProfileTierLevel _general;
    private bool[] _subLayerProfilePresent;
    private bool[] _subLayerLevelPresent;
    private ProfileTierLevel[] _subLayers;

    #endregion Fields

    /// <summary>
    /// The sub-layer arrays get maxSubLayers - 1 slots because General covers one layer; for
    /// example, maxSubLayers 3 gives arrays of length 2. A maxSubLayers of 0 makes a negative
    /// length, and array creation throws.
    /// </summary>
    public ProfileTierLevelSet(int maxSubLayers)
    {
        General = new ProfileTierLevel();
        SubLayerProfilePresent = new bool[maxSubLayers - 1];
        SubLayerLevelPresent = new bool[maxSubLayers - 1];
        // Only General is constructed; every SubLayers entry starts null until a caller assigns
        // it.
        SubLayers = new ProfileTierLevel[maxSubLayers - 1];
    }
}
