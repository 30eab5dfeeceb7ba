// Stand-in for the licence protection layer the server's licence checks call (the secure-licence store, its
// block decoder and the licence environment): no secure licence and no key are installed on this machine, so
// the secure check is off, nothing loads or decodes, and the environment reports no valid licence.
using System;
using Gardalor.Protection;

public static class CryptoHelper
{
    // Ids a licence file carries in its last 16 bytes to tell its layout; the real ids come with the
    // protection layer, these only stand in for them.
    private static readonly Guid Cropped2FileId = new Guid("7a0f3c52-5b1e-4c8e-9d3a-2e6b1f0c4d81");
    private static readonly Guid Cropped3FileId = new Guid("c4e81d29-0a6f-4b73-8e15-9f2d7b3a6c05");

    /// <summary>False: no secure licence is installed, so the server checks its hardware key instead.</summary>
    public static bool IsSecureModeEnabled()
    {
        return false;
    }

    /// <summary>Blocks of the installed secure licence: none is installed.</summary>
    public static int GetBlockCount()
    {
        return 0;
    }

    /// <summary>Refuses: there is no secure licence to load.</summary>
    public static byte[] LoadLicenseData()
    {
        throw new InvalidOperationException("No secure licence is installed.");
    }

    /// <summary>False: no Guardant key is present.</summary>
    public static bool HasValidLicense()
    {
        return false;
    }

    /// <summary>False: the licence environment was never set up here.</summary>
    public static bool IsFinalized()
    {
        return false;
    }

    /// <summary>Nothing of the licence environment is open, so there is nothing to shut down.</summary>
    public static void Shutdown()
    {
    }

    /// <summary>The layout a licence file's last 16 bytes name: Cropped2 for its id, the full layout otherwise.</summary>
    public static LicFileTypes GetLicFileType(byte[] licenseData)
    {
        if (licenseData.Length < 16)
            return LicFileTypes.Cropped3;
        var id = new byte[16];
        Buffer.BlockCopy(licenseData, licenseData.Length - 16, id, 0, 16);
        return new Guid(id) == Cropped2FileId ? LicFileTypes.Cropped2 : LicFileTypes.Cropped3;
    }

    public static Guid GetLicFileGuid(LicFileTypes fileType)
    {
        return fileType == LicFileTypes.Cropped2 ? Cropped2FileId : Cropped3FileId;
    }
}

/// <summary>
/// Decodes a 64-byte block of a secure licence with the licence key; with no key present it refuses.
/// </summary>
public static class PayloadDecoder
{
    public static byte[] Decode(byte[] block)
    {
        throw new InvalidOperationException("No licence key is present to decode with.");
    }
}

/// <summary>
/// The installed licence's status: with no licence installed it names no edition.
/// </summary>
public static class LicenseStatusFactory
{
    public static LicenseStatus GetStatus()
    {
        return new LicenseStatus(string.Empty);
    }
}
