/*
 * Holds a read-only snapshot of one video adapter: vendor, product name, hardware IDs, its
 * DecoderEngine and a driver version. The constructor overloads differ only in which of these
 * values the caller supplies. Any ID not supplied is set to 0, and the driver version falls back
 * to an empty Version (0.0) when it is missing or cannot be parsed. The properties only read the
 * fields back, and Equals compares all seven of them.
 */
using System;
using Decoders.Windows.Format.CodecWrapper.Gpu;

#region Description of the internal instance of a PCI Express Device of Class Type 0300 (Video Controller)

internal class GpuAdapterInfo : IEquatable<GpuAdapterInfo>
{
    #region InformationCollection Elements (Read-Only)

    private readonly GpuVendors Creator;

    private readonly string Name;

    private readonly int HwDeviceId;

    private readonly int HwSubsystemId;

    private readonly int HwRevision;

    /// <summary>
    /// Compared in Equals through DecoderEngine.Equals, which looks only at the decoder type.
    /// </summary>
    private readonly DecoderEngine GpuType;

    private readonly Version HwDriverVersion;

    #endregion InformationCollection Elements (Read-Only)

    #region Constructor and Properties, Equality

    public GpuVendors Vendor { get { return Creator; } }

    public string ProductName { get { return Name; } }

    public int DeviceId { get { return HwDeviceId; } }

    public int SubsystemId { get { return HwSubsystemId; } }

    public int RevisionId { get { return HwRevision; } }

    public DecoderEngine VideoDecoder { get { return GpuType; } }

    public Version DriverVersion { get { return HwDriverVersion; } }

    /// <summary>
    /// Builds a new default instance on every read, so no two callers share one.
    /// </summary>
    public static GpuAdapterInfo Empty { get { return new GpuAdapterInfo(); } }

    /// <summary>
    /// other, this ProductName and this VideoDecoder must be non-null, since each is dereferenced;
    /// versions match when their components match.
    /// </summary>
    public bool Equals(GpuAdapterInfo other)
    {
        return (Vendor.Equals(other.Vendor)
            && ProductName.Equals(other.ProductName)
            && DeviceId.Equals(other.DeviceId) && SubsystemId.Equals(other.SubsystemId)
            && RevisionId.Equals(other.RevisionId)
            && VideoDecoder.Equals(other.VideoDecoder) && DriverVersion.Equals(other.DriverVersion));
    }

    /// <summary>
    /// These defaults are what Empty returns: Unknown vendor and decoder, zero IDs and version 0.0.
    /// </summary>
    public GpuAdapterInfo()
    {
        Creator = GpuVendors.Unknown;
        Name = "Unknown";
        HwDeviceId = 0;
        HwSubsystemId = 0;
        HwRevision = 0;
        // Goes through Create, so Unknown takes the switch branch that assigns only Id.
        GpuType = DecoderEngine.Create(GpuVideoDecoderTypes.Unknown);
        HwDriverVersion = new Version();
    }

    /// <summary>
    /// The only overload that stores a revision; the driver version is always 0.0.
    /// </summary>
    public GpuAdapterInfo(GpuVendors vendor, string name, int deviceId, int subsystemId, int revision, DecoderEngine gpu)
    {
        Creator = vendor;
        Name = name;
        HwDeviceId = deviceId;
        HwSubsystemId = subsystemId;
        HwRevision = revision;
        GpuType = gpu;
        HwDriverVersion = new Version();
    }

    public GpuAdapterInfo(GpuVendors vendor, string name, int deviceId, int subsystemId, string driverVersion, DecoderEngine gpu)
    {
        Creator = vendor;
        Name = name;
        HwDeviceId = deviceId;
        HwSubsystemId = subsystemId;
        HwRevision = 0;
        GpuType = gpu;
        if (!String.IsNullOrEmpty(driverVersion))
        {
            Version newVersion;
            if (Version.TryParse(driverVersion, out newVersion))
            { HwDriverVersion = newVersion; }
            else
            { HwDriverVersion = new Version(); }
        }
        else
        { HwDriverVersion = new Version(); }
    }

    /// <summary>
    /// With no revision or driver text given, these stay at 0 and 0.0.
    /// </summary>
    public GpuAdapterInfo(GpuVendors vendor, string name, int deviceId, int subsystemId, DecoderEngine gpu)
    {
        Creator = vendor;
        Name = name;
        HwDeviceId = deviceId;
        HwSubsystemId = subsystemId;
        HwRevision = 0;
        GpuType = gpu;
        HwDriverVersion = new Version();
    }

    /// <summary>
    /// Parses the driver version the same way as the overload above, with the subsystem ID fixed at
    /// 0.
    /// </summary>
    public GpuAdapterInfo(GpuVendors vendor, string name, int deviceId, string driverVersion, DecoderEngine gpu)
    {
        Creator = vendor;
        Name = name;
        HwDeviceId = deviceId;
        HwSubsystemId = 0;
        HwRevision = 0;
        GpuType = gpu;
        if (!String.IsNullOrEmpty(driverVersion))
        {
            Version newVersion;
            if (Version.TryParse(driverVersion, out newVersion))
            { HwDriverVersion = newVersion; }
            else
            { HwDriverVersion = new Version(); }
        }
        else
        { HwDriverVersion = new Version(); }
    }

    /// <summary>
    /// The smallest overload: subsystem, revision and driver version all take their defaults.
    /// </summary>
    public GpuAdapterInfo(GpuVendors vendor, string name, int deviceId, DecoderEngine gpu)
    {
        Creator = vendor;
        Name = name;
        HwDeviceId = deviceId;
        HwSubsystemId = 0;
        HwRevision = 0;
        GpuType = gpu;
        HwDriverVersion = new Version();
    }

    #endregion Constructor and Properties, Equality

}

#endregion
