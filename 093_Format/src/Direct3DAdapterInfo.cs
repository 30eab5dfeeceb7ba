using System;

using SlimDX.Direct3D9;

using Decoders.Windows.Format.CodecWrapper.Gpu;

/// <summary>
/// Информация об активном адаптере
/// </summary>
internal class Direct3DAdapterInfo
{
    /// <summary>
    /// Найден адаптер, выводящий на монитор окна
    /// </summary>
    private readonly bool _isValid;
    /// <summary>
    /// Код производителя
    /// </summary>
    private readonly GpuVendors _vendorID;
    /// <summary>
    /// Код устройства
    /// </summary>
    private readonly int _deviceID;
    /// <summary>
    /// Индекс устройства совпадает с LUID
    /// </summary>
    private readonly Guid _deviceIdentifier;
    /// <summary>
    /// Версия драйвера
    /// </summary>
    private readonly Version _driverVersion = new Version();
    /// <summary>
    /// Наименование устройства
    /// </summary>
    private readonly string _deviceName = string.Empty;

    /// <summary>
    ///     Gets a value indicating whether a matching adapter was found.
    /// </summary>
    /// <value>
    ///     <c>true</c> if a matching adapter was found; otherwise, <c>false</c>.
    /// </value>
    public bool HasMatchingAdapter
    {
        get { return _isValid; }
    }

    /// <summary>
    ///     Gets the identifier of the vendor.
    /// </summary>
    /// <value>
    ///     The identifier of the vendor.
    /// </value>
    public GpuVendors Vendor
    {
        get { return _vendorID; }
    }
    /// <summary>
    ///     Gets the identifier of the device.
    /// </summary>
    /// <value>
    ///     The identifier of the device.
    /// </value>
    public int DeviceID
    {
        get { return _deviceID; }
    }
    /// <summary>
    ///     Gets the identifier of the device identifier.
    ///     Equal to LUID.
    /// </summary>
    /// <value>
    ///     The identifier of the device identifier.
    /// </value>
    public Guid Luid
    {
        get { return _deviceIdentifier; }
    }
    /// <summary>
    ///     Gets the driver version.
    /// </summary>
    /// <value>
    ///     The driver version.
    /// </value>
    public Version DriverVersion
    {
        get { return _driverVersion; }
    }
    /// <summary>
    ///     Gets the device name.
    /// </summary>
    /// <value>
    ///     The device name.
    /// </value>
    public string DeviceName
    {
        get { return _deviceName; }
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="Direct3DAdapterInfo" /> class.
    /// </summary>
    /// <param name="hwnd">Window handle.</param>
    /// <exception cref="System.ArgumentNullException">hwnd</exception>
    public Direct3DAdapterInfo(IntPtr hwnd)
    {
        // A zero handle is reported as a null argument because IntPtr cannot be null.
        if (IntPtr.Zero == hwnd)
        {
            throw new ArgumentNullException("hwnd");
        }

        // In a remote desktop session the object stays with its defaults and HasMatchingAdapter is
        // false.
        if (RemoteSessionChecker.IsRdpSessionActive())
            return;

        try
        {
            using (var d3d = new Direct3DEx())
            {
                var monitor = MonitorHelper.GetMonitorFromWindow(hwnd);
                // With no monitor for the window, no adapter is examined and the object stays
                // invalid.
                if (IntPtr.Zero == monitor)
                    return;

                // If several adapters drive the same monitor, the last one found wins, because the
                // loop does not stop at the first match.
                foreach (var ai in d3d.Adapters)
                {
                    if (ai.Monitor != monitor)
                        continue;

                    _vendorID = (GpuVendors)ai.Details.VendorId;
                    _deviceID = ai.Details.DeviceId;
                    _deviceIdentifier = GetAdapterLuid(d3d, ai);
                    _driverVersion = ai.Details.DriverVersion;
                    _deviceName = ai.Details.DeviceName;
                    _isValid = true;
                }
            }
        }
        catch (Exception e)
        {
            // A failure partway through the loop can leave some fields filled in while
            // HasMatchingAdapter stays false.
            LogManager.ThrowIfMarkedOrLog(e,"D3D9InfoHelper, D3DERR_NOTAVAILABLE");
        }
    }

    /// <summary>
    ///     Gets the adapter luid.
    /// </summary>
    /// <param name="direct3D">The Direct3D.</param>
    /// <param name="ai">The ai.</param>
    /// <returns>Adapter's LUID.</returns>
    private Guid GetAdapterLuid(Direct3DEx direct3D, AdapterInformation ai)
    {
        var luid = direct3D.GetAdapterLuid(ai.Adapter);

        var bytes = new byte[16];
        // The 8-byte LUID fills the first half of a 16-byte array and the rest stays zero, so the
        // Guid only carries the LUID and is not a real GUID.
        BitConverter.GetBytes(luid).CopyTo(bytes, 0);
        return new Guid(bytes);
    }
}
