/*
 * Describes a monitor by its pixel size and a flag, both filled from Win32 monitor enumeration.
 * GetWindowInfo enumerates every monitor but builds an entry only for the one whose handle equals
 * the value passed as enumeration data, while EnumerateWindows builds one entry per monitor whose
 * information can be read. Both return null when the enumeration itself fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

public class WindowInfo
{
    private bool _mIsVisible;

    /// <summary>
    /// Размер экрана
    /// </summary>
    private Size _mScreenSize;

    public bool IsVisible
    {
        get
        {
            return _mIsVisible;
        }
        set
        {
            _mIsVisible = value;
        }
    }

    /// <summary>
    /// Получает размер экрана
    /// </summary>
    public Size ScreenSize
    {
        get
        {
            return _mScreenSize;
        }
        set
        {
            _mScreenSize = value;
        }
    }

    /// <summary>
    /// Returns a monitor handle for the given window, not a window handle.
    /// </summary>
    public static IntPtr GetRootWindow(IntPtr window)
    {
        return User32Native.MonitorFromWindow(window, 2);
    }

    public static WindowInfo GetWindowInfo(IntPtr handle)
    {
        WindowInfo found = null;

        // The handle is also passed as the enumeration data, so the callback skips every other
        // monitor; it always returns true to keep enumerating, and found stays null when no
        // monitor matches.
        var screenParam = new User32Native.MonitorEnumProc((IntPtr monitor, IntPtr hdc, ref NativeRect rect, IntPtr data) =>
        {
            if(monitor != data)
            {
                return true;
            }

            var monitorInfo = default(MonitorInfoEx);
            // GetMonitorInfo needs the structure's size field set, so InitializeSize must run
            // first.
            monitorInfo.InitializeSize();

            if(User32Native.GetMonitorInfo(handle, ref monitorInfo))
            {
                // Width is right minus left and height is bottom minus top, so bounds 0,0 to
                // 1920,1080 give 1920x1080; IsVisible is true only when the flags equal exactly 1.
                found = new WindowInfo
                {
                    ScreenSize = new Size(monitorInfo.MonitorBounds.Right - monitorInfo.MonitorBounds.Left,
                                          monitorInfo.MonitorBounds.Bottom - monitorInfo.MonitorBounds.Top),
                    IsVisible = monitorInfo.Flags == 1u
                };
            }

            return true;
        });

        if(!User32Native.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, screenParam, handle))
        {
            return null;
        }

        return found;
    }

    /// <summary>
    /// Получает размеры всех мониторов
    /// </summary>
    /// <returns>Возвращает размеры всех мониторов</returns>
    public static IEnumerable<WindowInfo> EnumerateWindows()
    {
        var screensList = new List<WindowInfo>();

        var screenParam = new User32Native.MonitorEnumProc((IntPtr monitor, IntPtr hdc, ref NativeRect rect, IntPtr data) =>
        {
            var monitorInfo = default(MonitorInfoEx);
            monitorInfo.InitializeSize();

            // A monitor whose information cannot be read is skipped, so the list may be shorter
            // than the number of monitors.
            if(User32Native.GetMonitorInfo(monitor, ref monitorInfo))
            {
                var windowInfo = new WindowInfo
                {
                    ScreenSize = new Size(monitorInfo.MonitorBounds.Right - monitorInfo.MonitorBounds.Left,
                                          monitorInfo.MonitorBounds.Bottom - monitorInfo.MonitorBounds.Top),
                    IsVisible = monitorInfo.Flags == 1u
                };

                screensList.Add(windowInfo);
            }

            return true;
        });

        // A failed enumeration yields null rather than an empty list, so callers must check for
        // null.
        if (!User32Native.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, screenParam, IntPtr.Zero))
        {
            return null;
        }

        return screensList;
    }
}
