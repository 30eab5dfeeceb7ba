/*
 * Declares COM interfaces for reading a device's description document URL and for receiving
 * device-finder notifications, matched to their native counterparts by GUID.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UPNPLib {
	[ComImport]
	[TypeIdentifier]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("E7772804-3287-418E-9072-CF2B47238981")]
	public interface IUPnPDeviceDocumentAccess {
		[MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDocumentURL();
	}

  [ComImport]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [TypeIdentifier]
  [Guid("415A984A-88B3-49F3-92AF-0508BEDF0D6C")]
	public interface IUPnPDeviceFinderCallback {

    /// <summary>
    /// In an IUnknown-based interface, declaration order fixes the vtable slots, so these three
    /// methods must stay in the native order.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    void DeviceAdded(
			[In] int lFindData,
			[MarshalAs(UnmanagedType.Interface), In] UPnPDevice pDevice);
    [MethodImpl(MethodImplOptions.InternalCall)]
    void DeviceRemoved(
			[In] int lFindData,
			[MarshalAs(UnmanagedType.BStr), In] string bstrUDN);
    [MethodImpl(MethodImplOptions.InternalCall)]
		void SearchComplete(
      [In] int lFindData);
	}
}
