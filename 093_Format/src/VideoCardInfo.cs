/*
 * Holds a GPU's vendor and device id, plus either a description or a driver version, depending on
 * which constructor built it. Equality looks only at vendor and device id. This lets a detected
 * adapter, which carries a version, match a table entry, which carries a description.
 */
using System;
using Decoders.Windows.Format.CodecWrapper.Gpu;

internal class VideoCardInfo
{
    private readonly GpuVendors mVendor;
    private readonly int mDeviceId;
    private readonly string mDescription;
    private readonly Version mVersion;

    public VideoCardInfo(GpuVendors vendor, int deviceId, string description = "")
    {
        mVendor = vendor;
        mDeviceId = deviceId;
        mDescription = description;
    }

    /// <summary>
    /// With this constructor Description stays null; with the other one DriverVersion stays null.
    /// </summary>
    public VideoCardInfo(GpuVendors vendor, int deviceId, Version version)
    {
        mVendor = vendor;
        mDeviceId = deviceId;
        mVersion = version;
    }

    public GpuVendors Vendor
    {
        get { return mVendor; }
    }

    public int DeviceId
    {
        get { return mDeviceId; }
    }

    public string Description
    {
        get { return mDescription; }
    }

    public Version DriverVersion
    {
        get { return mVersion; }
    }

    public override bool Equals(object obj)
    {
        var o = obj as VideoCardInfo;

        if (o == null)
            return false;
        if (Vendor != o.Vendor)
            return false;
        if (DeviceId != o.DeviceId)
            return false;
        return true;
    }
}
