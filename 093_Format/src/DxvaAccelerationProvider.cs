/*
 * Decides once, at construction, whether DXVA hardware decoding can be used on the graphics
 * adapter behind the current process's main window, and logs the reason when it cannot. The
 * constructor runs its checks in a fixed order: a non-zero window handle, a matching Direct3D
 * adapter, a compatibility record for the vendor and device id, the record's minimum driver
 * version, and the record's acceleration flag. It returns at the first failed check, so later
 * fields keep their defaults. On success it stores the decoder limits from the record and marks
 * acceleration as available. For Nvidia adapters it also creates the object that backs the usage
 * and temperature properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Decoders.Windows.Format.CodecWrapper.Gpu;

// Мы должны понимать, может ли наша графическая подсистема использовать ускорение.
// Если да, какой метод ускорения?
// Если нет, то почему?
// Для этого мы, собственно, и создали этот класс
internal class DxvaAccelerationProvider : DecoderSettings
{
    public DxvaAccelerationProvider()
    {
        var logger = LogManager.CreateLog("HwAccelerationInfo");

        var windowHandle = Process.GetCurrentProcess().MainWindowHandle;
        // MainWindowHandle is zero when the process has no main window, so no adapter lookup is
        // attempted and every field keeps its default.
        if (windowHandle == IntPtr.Zero)
        {
            logger.LogError("It's immposible use DXVA acceleration: incorrect handle of widnow.");

            return;
        }

        
            var hd = new Direct3DAdapterInfo(windowHandle);

            if (!hd.HasMatchingAdapter)
            {
                logger.LogError("It's immposible use DXVA acceleration: D3D unavailable.");

                return;
            }

            var driverVersion = hd.DriverVersion;
            var gpuVendor = hd.Vendor;
            var gpuDeviceId = hd.DeviceId;
            var gpuDeviceIdentifier = hd.Luid;

            // This is stored before the compatibility checks, so DeviceIdentifier can hold a value
            // even when IsAvailable ends up false.
            mGpuDeviceIdentifier = gpuDeviceIdentifier;

            logger.LogInfo(
                string.Format("VendorId:{0}; DeviceId:{1}; DeviceIdentifier:{2};", gpuVendor, gpuDeviceId, gpuDeviceIdentifier)
                + string.Format("DeviceName:{0}; DriverVersion:{1}", hd.DeviceName, driverVersion)
            );

            GpuAdapterInfo gpuModelCompatClassFromTable;

            if (!TryGetCompatibilityRecord(gpuVendor, gpuDeviceId, out gpuModelCompatClassFromTable))
            {
                logger.LogError("It's immposible use DXVA acceleration: модель видеокарты не поддерживается.");

                return;
            }

            // The record carries the lowest driver version accepted for this model, and an older
            // installed driver rejects acceleration for that model.
            if (driverVersion < gpuModelCompatClassFromTable.DriverVersion)
            {
                logger.LogError(
                    string.Format(
                        "{0} Текущая версия драйвера ({1}) ",
                        "It's immposible use DXVA acceleration: ",
                        driverVersion
                    )
                    +
                    "не актуальна. Обновите драйвер."
                );

                return;
            }

            if (!gpuModelCompatClassFromTable.VideoDecoder.IsAccelerationAvailable)
            {
                logger.LogError("It's immposible use DXVA acceleration: ускорение не поддерживается.");

                return;
            }

            mGpuDecoderInfo = new GpuDecoderInfo(
                gpuModelCompatClassFromTable.VideoDecoder.MaxVideoStreamCount
                , gpuModelCompatClassFromTable.VideoDecoder.MaxWidth
                , gpuModelCompatClassFromTable.VideoDecoder.MaxHeight
                , gpuModelCompatClassFromTable.VideoDecoder.DecodingSpeed
            );

            logger.LogInfo(
                string.Format(
                    "decoder max stream count: {0}; max width: {1}; ",
                    mGpuDecoderInfo.DecoderMaxVideoStreamCount,
                    mGpuDecoderInfo.DecoderMaxWidth
                ) +
                string.Format(
                    "max height:{0}; max megapixps:{1}",
                    mGpuDecoderInfo.DecoderMaxHeight,
                    mGpuDecoderInfo.DecodingSpeed
                )
            );

            // This is set only after every check has passed, and the Nvidia step below does not
            // affect it.
            mIsAccelerationPossible = true;

            // For any other vendor mDxva2Info stays null, and the usage and temperature properties
            // then return 0.
            if (gpuVendor != GpuVendors.Nvidia)
                return;
            mDxva2Info = new Dxva2Info(hd.DeviceName);
    }

    public bool IsAvailable
    {
        get { return mIsAccelerationPossible; }
    }

    public Guid DeviceIdentifier
    {
        get { return mGpuDeviceIdentifier; }
    } 

    public GpuDecoderInfo Capabilities
    {
        get { return mGpuDecoderInfo; }
    }

    public double NvidiaUsage
    {
        get
        {
            // This also returns 0 when the constructor stopped at an earlier check.
            if (mDxva2Info == null)
                return 0d;

            return mDxva2Info.GetUsage();
        }
    }

    public double NvidiaTemperature
    {
        get
        {
            if (mDxva2Info == null)
                return 0d;

            return mDxva2Info.GetTemperature();
        }
    }

    /// <summary>
    /// Returns true only outside a remote session.
    /// </summary>
    public bool IsDxvaSupported()
    {
        return !RemoteSessionChecker.IsRemoteSession();
    }

    /// <summary>
    /// All fields are assigned only in the constructor; after an early return they stay Guid.Empty,
    /// false, null and null.
    /// </summary>
    private readonly Guid mGpuDeviceIdentifier;

    private readonly bool mIsAccelerationPossible;
    private readonly GpuDecoderInfo mGpuDecoderInfo;
    private readonly Dxva2Info mDxva2Info;
    
    /// <summary>
    /// Returns true only for a real record. A missing vendor entry yields GpuAdapterInfo.Empty, and
    /// an unmatched device id yields null from FirstOrDefault. Both cases return false.
    /// </summary>
    private static bool TryGetCompatibilityRecord(GpuVendors gpuVendor, int deviceId, out GpuAdapterInfo item)
    {
        List<GpuAdapterInfo> modelItems;
        if (!EmptyPlaceholder.GpuModelsTable.TryGetValue(gpuVendor, out modelItems))
        {
            item = GpuAdapterInfo.Empty;
        }
        else
        {
            // If several records share the device id, the first one in list order is used.
            item = modelItems.FirstOrDefault(i => i.DeviceId == deviceId);
        }
        return item != null && !item.Equals(GpuAdapterInfo.Empty);
    }
}
