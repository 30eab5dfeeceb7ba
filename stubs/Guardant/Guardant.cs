// Stand-in for the Guardant dongle and the server's calls into it (DongleValidator): no Guardant key is
// present on this machine, so every call reports that no key was found and nothing is read or written.
namespace Guardant
{
    /// <summary>A session with a Guardant key; none is ever opened here.</summary>
    public sealed class Handle
    {
    }

    /// <summary>Modes a block is written to the key in; callers add two of them together.</summary>
    public enum GrdAM
    {
        CFB = 1,
        Decrypt = 2
    }

    /// <summary>Number of the key's algorithm a block is written under; callers cast it from a number.</summary>
    public enum GrdAlgNum
    {
    }
}

namespace GuardantDotNetApi
{
}

/// <summary>
/// The server's Guardant key calls. With no key present: the key's flags read as 0, no session starts or
/// locks, nothing validates, reads fail and writes are dropped.
/// </summary>
public static class DongleValidator
{
    public static uint GetFlags()
    {
        return 0;
    }

    public static bool BasicStart(uint flags, ref Guardant.Handle handle)
    {
        handle = null;
        return false;
    }

    public static bool LockKeyChannel(Guardant.Handle handle)
    {
        return false;
    }

    public static bool Validate(Guardant.Handle handle)
    {
        return false;
    }

    public static int ReadData(Guardant.Handle handle, int address, ref bool success)
    {
        success = false;
        return 0;
    }

    public static void SetFlag(Guardant.Handle handle, bool value)
    {
    }

    public static void WriteDataToKey(Guardant.Handle handle, Guardant.GrdAlgNum algorithm, byte[] block, Guardant.GrdAM mode, byte[] data)
    {
    }
}
