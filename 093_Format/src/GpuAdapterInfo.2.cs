using System;
using Decoders.Windows.Format.CodecWrapper.Gpu;
using SlimDX.Direct3D9;

/// <summary>
/// Класс - обертка для дополнительных сведений об видеокарте, необходимых GpuDecoderEngine.GpuAccelerator
/// </summary>
internal class GpuAdapterInfo
{
    /// <summary>
    /// Инициализатор D3D9. Обращение к устройствам с помощью D3D перед инициализацией vendor-specific 
    /// библиотек (CUDA, AMD и т.п.) может привести к нарушению корректной работы библиотек
    /// Поэтому, для workaround, D3D не должен быть инициализирован раньше соответсвующие библиотек
    /// </summary>
    /// <param name="hwnd"></param>
    public GpuAdapterInfo(IntPtr hwnd)
    {
        // A zero handle cannot be mapped to a monitor, so it is rejected up front.
        if (hwnd == IntPtr.Zero)
            throw new ArgumentNullException("hwnd");

        // When Direct3D is disabled the object stays unavailable, with default vendor, empty name
        // and an empty Version.
        if (HardwareSupportChecker.IsDirect3DDisabled())
            return;

        try
        {
            // Disposed right after the adapter is read, so no Direct3D object outlives the
            // constructor.
            using (var d3D = new Direct3DEx())
            {
                IntPtr hMonitor = NativeMethods.GetMonitorFromWindow(hwnd);

                // No monitor for the window means no adapter can be matched, so IsAvailable stays
                // false.
                if(hMonitor == IntPtr.Zero)
                    return;

                // If several adapters report the same monitor, the last match overwrites the
                // earlier values.
                foreach (AdapterInformation information in d3D.Adapters)
                {
                    if(information.Monitor != hMonitor)
                        continue;

                    _vendor =  (GpuVendors)information.Details.VendorId;
                    _deviceId = information.Details.DeviceId;                        
                    _adapterLuid = GetAdapterLuid(d3D, information);
                    _driverVersion = information.Details.DriverVersion;
                    _deviceName = information.Details.DeviceName;                       
                    _isAvailable = true;
                }
            }
        }
        catch (Exception ex)
        {
            // Any Direct3D failure is logged and leaves IsAvailable false instead of failing the
            // caller.
            Logger.Error(ex, "D3D9InfoHelper, D3DERR_NOTAVAILABLE");
        }
    }

    /// <summary>
    /// Сообщает об успешной инициализации
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            return _isAvailable;
        }
    }

    /// <summary>
    /// Возвращает id производителя видеокарты
    /// </summary>
    public GpuVendors Vendor
    {
        get
        {
            return _vendor;
        }
    }

    /// <summary>
    /// Id видеокарты.
    /// </summary>
    public int DeviceId
    {
        get { return _deviceId; }
    }

    /// <summary>
    /// Возвращает уникальный идентификатор адаптера(уникальный среди перезагрузок)
    /// </summary>
    public Guid AdapterLuid
    {
        get { return _adapterLuid; }
    }

    /// <summary>
    /// Packs the 64-bit LUID into a Guid: its 8 bytes fill the first half of the buffer in
    /// BitConverter order and the rest stay zero.
    /// </summary>
    private Guid GetAdapterLuid(Direct3DEx d3D, AdapterInformation adapterInformation)
    {
        long luid = d3D.GetAdapterLuid(adapterInformation.Adapter);
        var buff = new byte[16];
        BitConverter.GetBytes(luid).CopyTo(buff, 0);

        return new Guid(buff);
    }

    /// <summary>
    /// Версия драйвера
    /// </summary>
    public System.Version DriverVersion
    {
        get { return _driverVersion; }
    }

    /// <summary>
    /// Имя устройства
    /// </summary>
    public string DeviceName
    {
        get { return _deviceName; }
    }

    private readonly bool _isAvailable;
    private readonly GpuVendors _vendor;       
    private readonly int _deviceId;        
    private readonly Guid _adapterLuid;
    private readonly Version _driverVersion = new Version();
    private readonly string _deviceName = string.Empty;
}
