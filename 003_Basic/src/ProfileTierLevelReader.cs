/// <summary>
/// Reads a profile, tier and level structure from a BitReader that the caller owns and shares. The
/// result is a ProfileTierLevelSet: the general block comes first, then per-sublayer present flags,
/// then padding, then any sublayer blocks whose flags are set. Each read advances the shared
/// reader. The caller must position the reader at the start of the structure, and afterwards it
/// sits just past it.
/// </summary>
class ProfileTierLevelReader
{
    readonly BitReader _reader;
    public ProfileTierLevelReader(BitReader reader)
    {
        _reader = reader;
    }
    public ProfileTierLevelSet ReadSubLayers(int maxSubLayers)
    {
        ProfileTierLevelSet vps_max_layers = new ProfileTierLevelSet(maxSubLayers);
        ReadProfileTierLevel(vps_max_layers.General);
        // The 8 bits that follow the general block are kept as its ReservedBits.
        vps_max_layers.General.ReservedBits = _reader.ReadBits(8);

        for (int i = 0; i < maxSubLayers - 1; i++)
        {
            vps_max_layers.SubLayerProfilePresent[i] = _reader.ReadBit() != 0;
            vps_max_layers.SubLayerLevelPresent[i] = _reader.ReadBit() != 0;
        }
        // Padding of 2 bits per unused slot up to 8 is read only when there is more than one
        // sublayer. For example, maxSubLayers = 3 reads flags for i = 0 and 1 (4 bits), then slots
        // 2 to 7 (12 bits), for 16 bits in all.
        if (maxSubLayers - 1 > 0)
        {
            for (int i = maxSubLayers - 1; i < 8; i++)
            {
                _reader.ReadBits(2);
            }
        }

        for (int i = 0; i < maxSubLayers - 1; i++)
        {
            // Every sublayer entry gets an object, so absent sublayers hold default values rather
            // than null.
            vps_max_layers.SubLayers[i] = new ProfileTierLevel();
            if (vps_max_layers.SubLayerProfilePresent[i])
            {
                ReadProfileTierLevel(vps_max_layers.SubLayers[i]);
            }
            if (vps_max_layers.SubLayerLevelPresent[i])
            {
                vps_max_layers.SubLayers[i].ReservedBits = _reader.ReadByte();
            }
        }
        return vps_max_layers;
    }
    void ReadProfileTierLevel(ProfileTierLevel profileTierLevel)
    {
        profileTierLevel.ProfileIdc = _reader.ReadBits(2);
        profileTierLevel.TierFlag = _reader.ReadBit() != 0;
        profileTierLevel.LevelIdc = _reader.ReadBits(5);
        // Each block reads 2 + 1 + 5 + 32 + 4 + 44 = 88 bits, in this fixed order.
        for (int i = 0; i < 32; i++)
        {
            profileTierLevel.SubLayerFlags[i] = _reader.ReadBit() != 0;
        }
        profileTierLevel.ProgressiveSource = _reader.ReadBit() != 0;
        profileTierLevel.InterlacedSource = _reader.ReadBit() != 0;
        profileTierLevel.NonPackedConstraint = _reader.ReadBit() != 0;
        profileTierLevel.FrameOnlyConstraint = _reader.ReadBit() != 0;
        _reader.ReadBits(44);
    }
}
