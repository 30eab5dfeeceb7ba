using System;
using System.Runtime.InteropServices;

namespace InputControllers.Melnonex.RawInput
{
    public class RawInput
    {
        #region private structs

        #region WM_INPUT
        /// <summary>
        /// The field order and sizes have to match the native header layout, because a buffer from
        /// GetRawInputData is read as this struct.
        /// </summary>
        struct RAWINPUTHEADER
        {
            public RAWINPUT_HEADER_TYPE HeaderType;
            public UInt32 Size;
            public IntPtr hDevice;
            public IntPtr wParam;
        }

        /// <summary>
        /// Count records of Size bytes each follow the header data in one block.
        /// </summary>
        struct RAWHID
        {
            public int dSize;
            public int dCount;
            public IntPtr RawData;
        }

        struct RAWINPUTDEVICELIST
        {
            public IntPtr hDevice;
            public UInt32 dwType;
        }

        #region RAWINPUTDEVICE

        /// <summary>
        /// Mirror for the struct 'RAWINPUTDEVICE' defined in the WinAPI Header file 'winuser.h'
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        struct STRUCT__RAWINPUTDEVICE
        {
            /// USHORT->unsigned short
            public System.UInt16 usUsagePage;

            /// USHORT->unsigned short
            public System.UInt16 usUsage;

            /// DWORD->unsigned int
            public uint dwFlags;

            /// HWND->HWND__*
            public System.IntPtr hwndTarget;
        }
        #endregion

        #endregion

        #region WM_INPUT_DEVICE_CHANGE

        /// <summary>
        /// Used for Windows Messages: WM_INPUT_DEVICE_CHANGE ...
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        struct STRUCT__MSG
        {
            /// HWND->HWND__*
            public System.IntPtr hwnd;

            /// UINT->unsigned int
            public uint message;

            /// WPARAM->UINT_PTR->unsigned int
            public System.UIntPtr wParam;

            /// LPARAM->LONG_PTR->int
            public System.IntPtr lParam;

            /// DWORD->unsigned int
            public uint time;

            /// POINT->tagPOINT
            public STRUCT__POINT pt;
        }

        /// <summary>
        /// Mirror for the struct 'tagPOINT' defined in the WinAPI Header file 'windef.h'
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        struct STRUCT__POINT
        {
            /// LONG->int
            public int x;

            /// LONG->int
            public int y;
        }
        #endregion

        #region RIDI_DEVICEINFO

        /// <summary>
        /// Mirror for the union named '' defined in the WinAPI Header file 'winuser.h'
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Explicit)]
        struct UNION__anon_118
        {
            /// DWORD->unsigned int
            [FieldOffsetAttribute(0)]
            public uint mouse;

            /// DWORD->unsigned int
            [FieldOffsetAttribute(0)]
            public uint keyboard;

            /// DWORD->unsigned int
            [FieldOffsetAttribute(0)]
            public uint hid;
        }

        /// <summary>
        /// Mirror for the struct 'tagRID_DEVICE_INFO' defined in the WinAPI Header file 'winuser.h'
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        internal struct STRUCT__RID_DEVICE_INFO
        {
            /// DWORD->unsigned int
            public uint cbSize;

            /// DWORD->unsigned int
            public uint dwType;

            public byte info;
        }
        #endregion

        #endregion
        #region DLL Imports

        #region User32, WM_INPUT

        /// <summary>
        /// Call once with a zero data pointer to get the required size in the size argument, then
        /// again with a buffer at least that large.
        /// </summary>
        [DllImport("User32.dll")]
        extern static uint GetRawInputData(IntPtr hRawInput, uint uiCommand, IntPtr pData, ref uint pcbSize, uint cbSizeHeader);

        /// <summary>
        /// Called the same way: first with a zero list pointer to get the device count, then with a
        /// buffer of count times the size of one entry.
        /// </summary>
        [DllImport("User32.dll")]
        extern static uint GetRawInputDeviceList(IntPtr pRawInputDeviceList, ref uint puiNumDevices, uint cbSize);

        /// <summary>
        /// The size argument is the size of a single entry, not of the whole array.
        /// </summary>
        [DllImport("User32.dll")]
        extern static bool RegisterRawInputDevices(STRUCT__RAWINPUTDEVICE[] pRawInputDevices, uint uiNumDevices, uint cbSize);

        #endregion

        #region Dbt (WM_DEVICECHANGE)

        /// <summary>
        /// PInvoke: DevBroadcastDeviceInterface
        /// </summary>
        [DllImportAttribute("SetupAPI.dll", EntryPoint = "DevBroadcastDeviceInterface1")]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        static extern int DevBroadcastDeviceInterface(System.IntPtr hWnd, ref STRUCT__DEV_BROADCAST_DEVICEINTERFACE pNotificationFilter, System.UInt32 dwFlags);
        
        /// PInvoke: DevBroadcastDeviceInterface
        /// </summary>
        [DllImportAttribute("SetupAPI.dll", EntryPoint = "DevBroadcastDeviceInterface2", SetLastError = true)]
        [return: MarshalAsAttribute(UnmanagedType.I4)]
        static extern int DevBroadcastDeviceInterface2(System.IntPtr hWnd, ref STRUCT__DEV_BROADCAST_DEVICEINTERFACE_W pNotificationFilter, System.UInt32 dwFlags);


        [DllImport("User32.dll")]
        extern static bool UnregisterDeviceNotification(IntPtr hHandle);


        /// <summary>
        /// Mirror for the struct 'DEV_BROADCAST_DEVICEINTERFACE_W' defined in the WinAPI Header file 'dbt.h'
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct STRUCT__DEV_BROADCAST_DEVICEINTERFACE_W
        {
            /// DWORD->unsigned int
            public uint dbcc_size;

            /// DWORD->unsigned int
            public uint dbcc_devicetype;

            /// DWORD->unsigned int
            public uint dbcc_reserved;

            /// GUID->_GUID
            public Guid dbcc_classguid;

            /// <summary>
            /// Only the first character of the variable-length name is declared; the rest of the
            /// name comes after the struct in native memory, so the size field has to cover it.
            /// </summary>
            public char dbcc_name;
        }

        [StructLayoutAttribute(LayoutKind.Sequential)]
        internal struct STRUCT__DEV_BROADCAST_DEVICEINTERFACE
        {

            /// <summary>
            /// Set to the marshalled size of this struct before the call.
            /// </summary>
            public int dbcc_size;
            public BroadcastDeviceType dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public char dbcc_name;
        }

        #endregion

        #endregion

        #region WM_INPUT
        /// <summary>
        /// Managed copy of one device-list entry: the device handle and its raw input type.
        /// </summary>
        internal struct RAWINPUTDEVICELIST_INTERNAL
        {
            public IntPtr Handle;
            public uint Type;
        }
        #endregion
        #region public enums

        #region WM_INPUT

        /// <summary>
        /// RAWINPUT Header data type
        /// </summary>
        public enum RAWINPUT_HEADER_TYPE : uint
        {
            /// <summary>
            /// mouse input
            /// </summary>
            RIM_MOUSE = 0,

            /// <summary>
            /// keyboard input
            /// </summary>
            RIM_KEYBOARD = 1,

            /// <summary>
            /// another device that is not the keyboard or the mouse
            /// </summary>
            RIM_HID = 2
        }
        #endregion

        #region WM_DEVICECHANGE

        /// <summary>
        /// Values match the device-type codes in the device-change broadcast header.
        /// </summary>
        public enum BroadcastDeviceType : int
        {
            DBT_DEVTYP_DEVICEINTERFACE = 5,
            DBT_DEVTYP_DEVNODE = 1,
            DBT_DEVTYP_HANDLE = 6,
            DBT_DEVTYP_PORT = 3,
            DBT_DEVTYP_VOLUME = 2,
        }

        #endregion

        #endregion
    }
}
