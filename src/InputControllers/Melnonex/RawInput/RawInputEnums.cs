using System;

namespace InputControllers.Melnonex.RawInput
{
    /// <summary>How a raw input device is registered for a window (RIDEV_*).</summary>
    [Flags]
    internal enum RawInputDeviceFlags : uint
    {
        NONE = 0,
        /// <summary>The device's input no longer comes to the window.</summary>
        REMOVE = 0x00000001,
    }

    /// <summary>The HID usage page of a raw input device.</summary>
    internal enum HidUsagePage : ushort
    {
        GENERIC = 0x01,
    }

    /// <summary>The HID usage (in the generic page) of a raw input device.</summary>
    internal enum HidUsage : ushort
    {
        Keyboard = 0x06,
    }
}
