/*
 * Wraps a SlimDX Direct3D9 device, taken either from a raw COM pointer or from an existing Device,
 * and exposes its COM pointer; Dispose releases the device once and clears the field, so repeat
 * calls do nothing.
 */
using Gardalor.DirectView.Base;
using SlimDX.Direct3D9;
using System;

internal class Direct3D9DeviceAdapter : IDirectViewDevice, IDirectViewResource, IDisposable
{
    private Device _device;
    public IntPtr NativePointer { get { return _device.ComPointer; } }
    public Direct3D9DeviceAdapter(IntPtr deviceComPtr)
    {
        if (deviceComPtr == IntPtr.Zero) throw new ArgumentException("deviceComPtr");
        _device = Device.FromPointer(deviceComPtr);
    }

    public Direct3D9DeviceAdapter(Device deviceEx)
    {
        if (deviceEx == null) throw new ArgumentNullException("deviceEx");
        _device = deviceEx;
    }

    public void Dispose()
    {
        if (_device != null)
        {
            _device.Dispose();
            _device = null;
        }
    }
}
