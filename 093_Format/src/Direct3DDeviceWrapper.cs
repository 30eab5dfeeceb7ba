/*
 * Creates a Direct3D 9Ex hardware device for a window, on the adapter that drives the window's
 * monitor, and exposes the window handle and the device's COM pointer. The constructor either
 * leaves a device in place or throws, so DevicePointer works on any built instance until Dispose
 * releases the device.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.DirectView.Base;
using SlimDX;
using SlimDX.Direct3D9;

internal class Direct3DDeviceWrapper : IDirectViewWindow, IDirectViewDevice, IDirectViewResource, IDisposable
{
	public IntPtr WindowHandle
	{
		get
		{
			return this.windowHandle;
		}
	}

	public IntPtr DevicePointer
	{
		get
		{
			return this.device.ComPointer;
		}
	}

	public Direct3DDeviceWrapper([In] IntPtr hwnd)
	{
		if (hwnd == IntPtr.Zero)
		{
			throw new ArgumentNullException("hwnd");
		}
		this.windowHandle = hwnd;
		try
		{
			using (Direct3DEx direct3DEx = new Direct3DEx())
			{
				// A zero monitor handle skips device creation and ends in the exception below.
				IntPtr monitorHandle = MonitorHelper.MonitorFromWindow(hwnd);
				if (monitorHandle != IntPtr.Zero)
				{
					MonitorHelper monitor = MonitorHelper.FromHandle(monitorHandle);
					// The back buffer takes the whole monitor's size rather than the window's.
					int width = monitor.GetBounds().Width;
					int height = monitor.GetBounds().Height;
					int adapterIndex = -1;
					AdapterInformation adapterInformation = null;
					// The loop runs from the last adapter down and overwrites on each match, so
					// the lowest-numbered matching adapter wins: if adapters 0 and 2 both report
					// this monitor, adapter 0 is used.
					for (int i = direct3DEx.AdapterCount - 1; i >= 0; i--)
					{
						AdapterInformation adapter = direct3DEx.Adapters[i];
						if (adapter.Monitor == monitorHandle)
						{
							adapterInformation = adapter;
							adapterIndex = adapter.Adapter;
						}
					}
					if (adapterIndex >= 0 && adapterInformation != null)
					{
						// The 65536 bit of the device caps picks hardware or software vertex
						// processing; Multithreaded and FpuPreserve are set in either case.
						bool hardwareVertexProcessing = ((int)direct3DEx.GetDeviceCaps(adapterIndex, DeviceType.Hardware).DeviceCaps & 65536) != 0;
						CreateFlags createFlags = 0;
						createFlags |= CreateFlags.Multithreaded;
						createFlags |= CreateFlags.FpuPreserve;
						createFlags |= (hardwareVertexProcessing ? CreateFlags.HardwareVertexProcessing : CreateFlags.SoftwareVertexProcessing);
						PresentParameters presentParameters = new PresentParameters
						{
							SwapEffect = SwapEffect.Discard,
							DeviceWindowHandle = hwnd,
							Windowed = true,
							BackBufferWidth = width,
							BackBufferHeight = height,
							BackBufferFormat = Format.X8R8G8B8,
							PresentFlags = PresentFlags.None
						};
						this.device = new DeviceEx(direct3DEx, adapterIndex, DeviceType.Hardware, hwnd, createFlags, presentParameters);
					}
				}
			}
		}
		catch
		{
			throw;
		}
		// Raising the error after the try covers the case where no adapter matches the
		// monitor, so no instance exists without a device.
		if (this.device == null)
		{
			throw new GardalorException("No D3D9DeviceEx");
		}
	}

	public void Dispose()
	{
		// The volatile flag makes repeated calls return early, so the device is disposed at most
		// once.
		if (this.disposed)
		{
			return;
		}
		this.disposed = true;
		ComObject comObject = this.device;
		if (comObject == null)
		{
			return;
		}
		comObject.Dispose();
	}

	private volatile bool disposed;

	private readonly DeviceEx device;

	private readonly IntPtr windowHandle;
}
