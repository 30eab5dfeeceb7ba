/*
 * Finds one keyboard-class raw input device by matching its device name against a pattern, then
 * forwards that device's keys to a key handler, which reports button and axis events through the
 * notifier callbacks. StartListen creates a hidden window, registers it for keyboard raw input and
 * device-change notifications, and subscribes to the thread's message filter. Each WM_INPUT sets
 * _isUsed according to whether it came from the matched device, and the WM_KEYDOWN and WM_KEYUP
 * messages that follow depend on that flag. Presses are read from the raw data, while releases
 * come from WM_KEYUP. StartListen must run before StopListen or Dispose, because both use
 * _hwndSource.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using Gardalor.InputControllers;
using Gardalor.InputControllers.Actions;
using InputControllers.Melnonex.RawInput;
using System.Text.RegularExpressions;

internal sealed class MelnonexRawInputController : InputControllerNotifier, IInputController, IDisposable
{
    /// <summary>
    /// The pattern can match anywhere in the device name, and the match ignores case.
    /// </summary>
    private const string RegexDevKey = @"VID_0525&PID_A4AC";

    /// <summary>
    /// These are the Win32 RIDI_DEVICENAME query code and the RIM_TYPEKEYBOARD and RIM_TYPEHID
    /// device types.
    /// </summary>
    private const uint RidiDeviceName = 0x20000007;
    private const uint RimTypeKeyboard = 1;
    private const uint RimTypeHid = 2;

    /// <summary>
    /// These are the Win32 message numbers for WM_INPUT, WM_KEYDOWN, WM_KEYUP and WM_DEVICECHANGE.
    /// </summary>
    private const int WmInput = 0x00FF;
    private const int WmKeyDown = 0x0100;
    private const int WmKeyUp = 0x0101;
    private const int WmDeviceChange = 0x0219;

    private const int NoVirtualKey = 255;

    /// <summary>
    /// It receives WPF keys and calls back the three notifier methods passed in the constructor.
    /// </summary>
    private readonly MelnonexPtzKeyboardHandler _state;
    /// <summary>
    /// This is the raw input handle of the matched device, or IntPtr.Zero when no device matched.
    /// It is compared with the source of each WM_INPUT.
    /// </summary>
    private IntPtr _cameraStandDeviceId;
    /// <summary>
    /// This is the notification handle from RegisterDeviceArrival, released again in StopListen.
    /// </summary>
    private IntPtr _cameraStandRawInputHandle;

    /// <summary>
    /// This flag holds the result of the most recent WM_INPUT, so key messages are claimed only
    /// after input from the matched device.
    /// </summary>
    private bool _isUsed;

    private HwndSource _hwndSource;

    public MelnonexRawInputController() {
        _state = new MelnonexPtzKeyboardHandler(OnButtonPressed, OnButtonReleased, OnAxisStateChanged);
    }

    public Guid Id => _joystickDeviceId;
    public Guid DeviceClassId => _keyboardDeviceId;

    public string Name => _name;

    private readonly Guid _joystickDeviceId = new Guid("2ED98583-D0B5-4761-93E9-0B5C93D75B3C");
    private readonly Guid _keyboardDeviceId = typeof(MelnonexKeyboardFinder).GUID;
    private readonly string _name = "Melnonex DHI-NKB1000";

    /// <summary>
    /// The device list is searched afresh on every call, and the handle found is discarded.
    /// </summary>
    public static bool IsConnected() {
        IntPtr cameraStandDeviceId;
        return GetDevices(out cameraStandDeviceId);
    }

    /// <summary>
    /// Both native lists are read with a two-call pattern: the first call returns only a count or a
    /// size, and the second fills a buffer of that size. The first matching entry in list order
    /// wins.
    /// </summary>
    private static bool GetDevices(out IntPtr cameraStandDeviceId) {
        uint deviceCount = 0;
        int dwSize = Marshal.SizeOf(typeof(RawInputDeviceEntry));

        // A nonzero result means the count query failed, so the search reports that no device was
        // found.
        if (RawInputNative.GetRawInputDeviceList(IntPtr.Zero, ref deviceCount, (uint)dwSize) != 0) {
            cameraStandDeviceId = IntPtr.Zero;
            return false;
        }

        // For example, 6 devices with 16-byte entries need a 96-byte buffer.
        IntPtr pRawInputDeviceList = Marshal.AllocHGlobal((int)(dwSize * deviceCount));
        try {
            RawInputNative.GetRawInputDeviceList(pRawInputDeviceList, ref deviceCount, (uint)dwSize);
            for (int i = 0; i < deviceCount; i++) {
                uint pcbSize = 0;
                // Entry i lies at base + i * dwSize. ToInt64 keeps the address arithmetic correct
                // on 64-bit pointers.
                var rid = (RawInputDeviceEntry)Marshal.PtrToStructure(new IntPtr(pRawInputDeviceList.ToInt64() + dwSize * i), typeof(RawInputDeviceEntry));
                RawInputNative.GetRawInputDeviceInfo(rid.Device, RidiDeviceName, IntPtr.Zero, ref pcbSize);
                if (pcbSize > 0) {
                    IntPtr pData = Marshal.AllocHGlobal((int)pcbSize);
                    try {
                        RawInputNative.GetRawInputDeviceInfo(rid.Device, RidiDeviceName, pData, ref pcbSize);
                        // Only keyboard and HID entries are matched by name. The names of other
                        // entry types are read and then ignored.
                        if (rid.Type == RimTypeKeyboard || rid.Type == RimTypeHid) {
                            var device = Marshal.PtrToStringAnsi(pData);
                            // Continuing inside the try still runs the finally, so pData is freed
                            // before the next entry is read.
                            if (device == null)
                                continue;
                            if (Regex.IsMatch(device, RegexDevKey, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)) {
                                cameraStandDeviceId = rid.Device;
                                // Returning from the nested try runs both finally blocks, freeing
                                // the name buffer and the list buffer.
                                return true;
                            }
                        }
                    }
                    finally {
                        Marshal.FreeHGlobal(pData);
                    }
                }
            }
        }
        finally {
            Marshal.FreeHGlobal(pRawInputDeviceList);
        }
        // No entry matched, so the out handle is reset to IntPtr.Zero.
        cameraStandDeviceId = IntPtr.Zero;
        return false;
    }

    /// <summary>
    /// These four flags cover all axes used by the default configuration's movement, zoom and focus
    /// bindings.
    /// </summary>
    public InputControllerAxis GetAxesMask() {
        return InputControllerAxis.X | InputControllerAxis.Y | InputControllerAxis.Z | InputControllerAxis.RZ;
    }

    /// <summary>
    /// Axis directions map to movement, zoom and focus. The numeric codes 75 to 105 map to presets:
    /// the preset number is the code minus 74 (the keyboard sends a typed preset number plus 74).
    /// </summary>
    public List<KeyValuePair<HotInputCombination, ActionTypeBase>> GetDefaultConfiguration() {
        // A new list with new action objects is built on each call, so callers can change the
        // result without affecting later calls.
        return new List<KeyValuePair<HotInputCombination, ActionTypeBase>> {
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( InputControllerAxis.X, AxisValueSign.NEGATIVE_AXIS),       new MoveLeftActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( InputControllerAxis.X, AxisValueSign.POSITIVE_AXIS),       new MoveRightActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( InputControllerAxis.Y, AxisValueSign.POSITIVE_AXIS),       new MoveUpActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( InputControllerAxis.Y, AxisValueSign.NEGATIVE_AXIS),       new MoveDownActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( InputControllerAxis.Z, AxisValueSign.NEGATIVE_AXIS),       new ZoomOutActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( InputControllerAxis.Z, AxisValueSign.POSITIVE_AXIS),       new ZoomInActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( InputControllerAxis.RZ, AxisValueSign.NEGATIVE_AXIS),      new FocusNearActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( InputControllerAxis.RZ, AxisValueSign.POSITIVE_AXIS),      new FocusFarActionType()),

            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 75 ), new PresetActionType(1)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 76 ), new PresetActionType(2)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 77 ), new PresetActionType(3)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 78 ), new PresetActionType(4)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 79 ), new PresetActionType(5)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 80 ), new PresetActionType(6)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 81 ), new PresetActionType(7)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 82 ), new PresetActionType(8)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 83 ), new PresetActionType(9)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 84 ), new PresetActionType(10)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 85 ), new PresetActionType(11)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 86 ), new PresetActionType(12)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 87 ), new PresetActionType(13)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 88 ), new PresetActionType(14)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 89 ), new PresetActionType(15)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 90 ), new PresetActionType(16)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 91 ), new PresetActionType(17)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 92 ), new PresetActionType(18)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 93 ), new PresetActionType(19)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 94 ), new PresetActionType(20)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 95 ), new PresetActionType(21)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 96 ), new PresetActionType(22)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 97 ), new PresetActionType(23)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 98 ), new PresetActionType(24)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 99 ), new PresetActionType(25)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 100 ), new PresetActionType(26)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 101 ), new PresetActionType(27)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 102 ), new PresetActionType(28)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 103 ), new PresetActionType(29)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 104 ), new PresetActionType(30)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>( new HotInputCombination( 105 ), new PresetActionType(31)),
        };
    }

    public void StartListen() {
        // This is a zero-sized window with no parent. It exists only to receive raw input and
        // device-change messages.
        _hwndSource = new HwndSource(0, 0, 0, 0, 0, String.Empty, IntPtr.Zero);

        // If registration fails, nothing else is hooked up, but _hwndSource is already set, so
        // StopListen can still run without a null reference.
        if (RawInputNative.BindKeyboard(_hwndSource.Handle, RawInputDeviceFlags.NONE) == false) {
            LoggerHolder.Logger.LogError("Could not register Melnonex raw input device.");
            return;
        }

        // The device notifications arrive as WM_DEVICECHANGE and reach HwndSourceHook through the
        // hook added next.
        _cameraStandRawInputHandle = RawInputNative.RegisterDeviceArrival(_hwndSource.Handle);
        _hwndSource.AddHook(HwndSourceHook);
        // The filter sees messages from this thread's WPF message loop. That lets it claim
        // WM_INPUT and key messages before they reach their targets.
        ComponentDispatcher.ThreadFilterMessage += OnThreadFilterMessage;
        // A missing device does not stop listening, because a later WM_DEVICECHANGE repeats the
        // search.
        if (GetDevices(out _cameraStandDeviceId) == false) {
            LoggerHolder.Logger.LogError("Melnonex keyboard controller not connected.");
        }
    }

    public void StopListen() {
        // The steps of StartListen are undone here, while the window and its hook stay in place.
        RawInputNative.UnregisterDeviceNotification(_cameraStandRawInputHandle);
        RawInputNative.BindKeyboard(_hwndSource.Handle, RawInputDeviceFlags.REMOVE);
        ComponentDispatcher.ThreadFilterMessage -= OnThreadFilterMessage;
    }

    public void Dispose() {
        StopListen();
    }

    private IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
        // Every connect or disconnect repeats the full search, replacing the stored handle with
        // IntPtr.Zero if the device is gone.
        if (msg == WmDeviceChange) {
            // device connected or disconnected
            GetDevices(out _cameraStandDeviceId);
        }
        // Leaving handled false lets the window's normal processing continue.
        return IntPtr.Zero;
    }

    private void OnThreadFilterMessage(ref System.Windows.Interop.MSG msg, ref bool handled) {
        switch (msg.message) {
            // A release is taken from the virtual key in wParam, which is converted to a WPF Key
            // before it reaches the handler.
            case WmKeyUp:
                if (_isUsed) {
                    handled = true;
                    var keyCode = KeyInterop.KeyFromVirtualKey((int)msg.wParam);
                    _state.HandleKeyRelease(keyCode);
                }
                break;
            case WmInput:
                HandleInput(msg.lParam, ref handled);
                break;
            // A key-down is only swallowed here, because the press was already reported from the
            // raw data, and reporting it here too would count it twice.
            case WmKeyDown:
                if (_isUsed) {
                    handled = true;
                }
                break;
        }
    }

    private void HandleInput(IntPtr lParam, ref bool handled) {
        int pcbSize = 0;
        // This first call, with a null buffer, only writes the required size into pcbSize.
        RawInputNative.GetRawInputData(lParam, DataCommand.RID_INPUT, IntPtr.Zero, ref pcbSize, Marshal.SizeOf(typeof(RawInputData)));
        ValuePair raw;
        int iResult = RawInputNative.GetRawInputData(lParam, DataCommand.RID_INPUT, out raw, ref pcbSize, Marshal.SizeOf(typeof(RawInputData)));
        // A result that differs from the size reported by the first call means the read failed. In
        // that case _isUsed keeps its previous value.
        if (pcbSize != iResult) {
            LoggerHolder.Logger.LogError("Error getting keyboards data.");
            return;
        }
        // The source handle is compared on every message, so input from other keyboards clears the
        // flag and passes through unclaimed.
        _isUsed = (IntPtr)raw.Key.Device == _cameraStandDeviceId;
        if (!_isUsed) {
            return;
        }

        // Marking the message handled stops other handlers on this thread from processing input
        // from the matched device.
        handled = true;

        int keyCode = raw.Value.Keyboard.KeyCode;
        // Code 255 is skipped, but _isUsed is already true, so the matching key messages are still
        // swallowed.
        if (keyCode == NoVirtualKey) {
            return;
        }
        var key = KeyInterop.KeyFromVirtualKey(keyCode);
        // The converted key goes to the handler, which decides which button or axis event to
        // raise.
        _state.HandleKeyPress(key);
    }
}
