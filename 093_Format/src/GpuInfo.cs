/*
 * Describes known GPU adapters and decides at startup whether hardware video decoding can be used.
 * GpuAdapterInfo2 is an immutable record of vendor, device and subsystem ids, decoder profile and
 * minimum driver version. HardwareAccelerationInfo reads the live adapter through the main window
 * handle and looks it up in a per-vendor table of these records. It then checks the driver version
 * and decoder support, in that order, and enables acceleration only if every check passes.
 */
using System;
using System.Diagnostics;
using Gardalor;
using Decoders.Windows.Format.CodecWrapper.Gpu;

/// <summary>
/// Value-style record compared field by field. The Empty instance acts as the "not found" marker in
/// adapter lookups.
/// </summary>
internal class GpuAdapterInfo2 : IEquatable<GpuAdapterInfo2>
{
    private readonly GpuVendors _vendor;
    private readonly string _name;
    private readonly int _deviceId;
    private readonly int _subsystemId;
    private readonly int _revisionId;
    private readonly GpuDecoderProfile _decoder;
    private readonly Version _minDriverVersion;

    public GpuVendors Vendor => _vendor;
    public string Name => _name;
    public int DeviceId => _deviceId;
    public int SubsystemId => _subsystemId;
    public int RevisionId => _revisionId;
    public GpuDecoderProfile Decoder => _decoder;
    public Version MinDriverVersion => _minDriverVersion;
    /// <summary>
    /// Each access builds a new instance, so callers compare against it with Equals rather than by
    /// reference.
    /// </summary>
    public static GpuAdapterInfo2 Empty => new GpuAdapterInfo2();

    /// <summary>
    /// Compares all seven fields, including Name as a string and MinDriverVersion by value. A table
    /// entry built with the same defaults as Empty therefore equals Empty.
    /// </summary>
    public bool Equals(GpuAdapterInfo2 other)
    {
        return Vendor.Equals(other.Vendor) && Name.Equals(other.Name) && DeviceId.Equals(other.DeviceId) && SubsystemId.Equals(other.SubsystemId) && RevisionId.Equals(other.RevisionId) && Decoder.Equals(other.Decoder) && MinDriverVersion.Equals(other.MinDriverVersion);
    }

    public GpuAdapterInfo2()
    {
        _vendor = GpuVendors.Unknown;
        _name = "Unknown";
        _deviceId = 0;
        _subsystemId = 0;
        _revisionId = 0;
        _decoder = GpuDecoderProfile.FromDecoderType(GpuVideoDecoderTypes.Unknown);
        // Version() is 0.0, which any driver version compares as at least, so no minimum is
        // enforced.
        _minDriverVersion = new Version();
    }

    public GpuAdapterInfo2(GpuVendors vendor, string name, int deviceId, int subsystemId, int revisionId, GpuDecoderProfile decoder)
    {
        _vendor = vendor;
        _name = name;
        _deviceId = deviceId;
        _subsystemId = subsystemId;
        _revisionId = revisionId;
        _decoder = decoder;
        _minDriverVersion = new Version();
    }

    /// <summary>
    /// Overload that takes the minimum driver version as text. RevisionId is fixed at 0.
    /// </summary>
    public GpuAdapterInfo2(GpuVendors vendor, string name, int deviceId, int subsystemId, string minDriverVersion, GpuDecoderProfile decoder)
    {
        _vendor = vendor;
        _name = name;
        _deviceId = deviceId;
        _subsystemId = subsystemId;
        _revisionId = 0;
        _decoder = decoder;
        Version parsedVersion;
        // Version.TryParse needs two to four dotted parts. For example, "27.21" parses to 27.21,
        // while "27", an empty string or null falls back to 0.0, which means no minimum.
        if (!string.IsNullOrEmpty(minDriverVersion) && Version.TryParse(minDriverVersion, out parsedVersion))
        {
            _minDriverVersion = parsedVersion;
            return;
        }
        _minDriverVersion = new Version();
    }

    public GpuAdapterInfo2(GpuVendors vendor, string name, int deviceId, int subsystemId, GpuDecoderProfile decoder)
    {
        _vendor = vendor;
        _name = name;
        _deviceId = deviceId;
        _subsystemId = subsystemId;
        _revisionId = 0;
        _decoder = decoder;
        _minDriverVersion = new Version();
    }

    public GpuAdapterInfo2(GpuVendors vendor, string name, int deviceId, string minDriverVersion, GpuDecoderProfile decoder)
    {
        _vendor = vendor;
        _name = name;
        _deviceId = deviceId;
        _subsystemId = 0;
        _revisionId = 0;
        _decoder = decoder;
        Version parsedVersion;
        if (!string.IsNullOrEmpty(minDriverVersion) && Version.TryParse(minDriverVersion, out parsedVersion))
        {
            _minDriverVersion = parsedVersion;
            return;
        }
        _minDriverVersion = new Version();
    }

    public GpuAdapterInfo2(GpuVendors vendor, string name, int deviceId, GpuDecoderProfile decoder)
    {
        _vendor = vendor;
        _name = name;
        _deviceId = deviceId;
        _subsystemId = 0;
        _revisionId = 0;
        _decoder = decoder;
        _minDriverVersion = new Version();
    }
}

/// <summary>
/// Runs every capability check once, in the constructor, and exposes the outcome. IsEnabled stays
/// false if any check fails.
/// </summary>
internal class HardwareAccelerationInfo : DxvaInfoProvider
{
    private readonly Guid _deviceIdentifier;
    private readonly bool _isEnabled;
    private readonly DecoderLimits _decoderLimits;
    private readonly NvidiaDecoderSession _nvidiaSession;

    public Guid DeviceIdentifier => _deviceIdentifier;

    public bool IsEnabled => _isEnabled;

    public DecoderLimits DecoderLimits => _decoderLimits;

    /// <summary>
    /// Reports 0.0 whenever no NVIDIA session was created, which covers other vendors and any early
    /// exit from the constructor.
    /// </summary>
    public double GpuLoad => _nvidiaSession == null ? 0.0 : _nvidiaSession.GetGpuLoad();

    public HardwareAccelerationInfo()
    {
        IMcLogger logger = LogManager.GetLogger("HwAccelerationInfo");
        // A process with no visible main window yet gets IntPtr.Zero here. This instance must
        // therefore be created after the main window exists, or acceleration stays disabled.
        IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
        if (mainWindowHandle == IntPtr.Zero)
        {
            logger.LogError("Ускорение на видеокарте использовать невозможно: неверный хэндл окна.");
            return;
        }
        GpuAdapterInfo adapterInfo = new GpuAdapterInfo(mainWindowHandle);
        if (!adapterInfo.IsAvailable)
        {
            logger.LogError("Ускорение на видеокарте использовать невозможно: D3D недоступно.");
            return;
        }
        Version driverVersion = adapterInfo.DriverVersion;
        GpuVendors vendor = adapterInfo.Vendor;
        int deviceId = adapterInfo.DeviceId;
        Guid adapterLuid = adapterInfo.AdapterLuid;
        // Set before the support checks, so DeviceIdentifier holds the adapter LUID even when
        // acceleration ends up disabled.
        _deviceIdentifier = adapterLuid;
        logger.LogInfo("VendorId:" + vendor + "; DeviceId:" + deviceId + "; DeviceIdentifier:" + adapterLuid + ";" + "DeviceName:" + adapterInfo.DeviceName + "; DriverVersion:" + driverVersion);
        GpuAdapterInfo2 supportedAdapter;
        if (!TryFindSupportedAdapter(vendor, deviceId, out supportedAdapter))
        {
            logger.LogError("Ускорение на видеокарте использовать невозможно: модель видеокарты не поддерживается.");
            return;
        }
        // With a minimum of 0.0 (none given), any real driver version passes this check.
        if (driverVersion < supportedAdapter.MinDriverVersion)
        {
            logger.LogError("Ускорение на видеокарте использовать невозможно: " + " Текущая версия драйвера (" + driverVersion + ") " + "не актуальна. Обновите драйвер.");
            return;
        }
        if (!supportedAdapter.Decoder.IsSupported)
        {
            logger.LogError("Ускорение на видеокарте использовать невозможно: ускорение не поддерживается.");
            return;
        }
        // The limits come from the matched table entry's decoder profile, not from querying the
        // device. They are only assigned once the adapter, driver and decoder checks have all
        // passed.
        _decoderLimits = new DecoderLimits(supportedAdapter.Decoder.ReferenceFrames, supportedAdapter.Decoder.MaxWidth, supportedAdapter.Decoder.MaxHeight, supportedAdapter.Decoder.MaxMegapixels);
        logger.LogInfo("decoder max stream count: " + DecoderCapabilities.MaxStreamCount + "; max width: " + DecoderCapabilities.MaxWidth + "; " + "max height:" + DecoderCapabilities.MaxHeight + "; max megapixps:" + DecoderCapabilities.MaxMegapixels);
        // Enabling happens before the vendor branch, so non-NVIDIA adapters are enabled too, just
        // without a load-reporting session.
        _isEnabled = true;
        if (vendor != GpuVendors.Nvidia)
            return;
        _nvidiaSession = new NvidiaDecoderSession(adapterInfo.DeviceName);
    }

    public bool IsHardwareDecodingAvailable()
    {
        return HardwareSupportChecker.IsHardwareDecodingSupported();
    }

    /// <summary>
    /// Looks up the vendor's list, then takes the first entry whose DeviceId matches. Subsystem and
    /// revision ids are ignored, so with duplicate device ids the earlier entry wins.
    /// </summary>
    private static bool TryFindSupportedAdapter(GpuVendors vendor, int deviceId, out GpuAdapterInfo2 adapter)
    {
        if (EmptyHolder.SupportedAdapters.TryGetValue(vendor, out var adapters))
        {
            // FirstOrDefault yields null when no entry matches, and the return check below treats
            // that null as not found.
            adapter = System.Linq.Enumerable.FirstOrDefault(adapters, candidate => candidate.DeviceId == deviceId);
        }
        else
        {
            adapter = GpuAdapterInfo2.Empty;
        }
        // Succeeds only for a real match. A null result, an unknown vendor, or an entry equal to
        // Empty all return false.
        return adapter != null && !adapter.Equals(GpuAdapterInfo2.Empty);
    }
}
