/*
 * Wraps one DirectInput game controller and turns its polled state into button, axis and
 * point-of-view events. TryInitialize opens the device, binds it to a hidden window handle,
 * records which axes exist in a bit mask and scales every axis to -100..100. StartListen acquires
 * the device and starts a 30 ms timer whose ticks run DevicePolling, which compares each new state
 * with the previous one and raises events through the base class's Raise methods. StopListen and
 * the polling ticks share one lock, and TryInitialize must succeed before StartListen, StopListen
 * or Dispose can use the joystick.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SlimDX.DirectInput;
using System.Threading;
using System.Windows.Interop;
using Gardalor.InputControllers;
using Gardalor.InputControllers.Actions;

/// <summary>
/// Реализует интерфейс устройства ввода на основе SlimDx.
/// </summary>
public class JoystickController : InputControllerEventSource, IInputController, IDisposable
{
    /// <summary>
    /// Supplied by the caller and shared with other controllers; Dispose leaves it untouched.
    /// </summary>
    private readonly DirectInput _DirectInput;    // DI компонента SlimDX        

    private Joystick _Joystick;

    /// <summary>
    /// Null until the first successful poll, which only stores a baseline, so controls already
    /// pressed or deflected when listening starts raise no events.
    /// </summary>
    private JoystickState _PrevState;

    /// <summary>
    /// Also serves as the "listening" flag: DevicePolling returns at once when this is null.
    /// </summary>
    private Timer _PollingTimer;

    private readonly object _PollLock = new object();

    /// <summary>
    /// Owns the hidden window whose handle SetCooperativeLevel requires; it is held only to be
    /// disposed.
    /// </summary>
    private IDisposable _HwndSource;

    private Guid _Id;

    private string _Name;

    /// <summary>
    /// Built by TryInitialize with |=; zero until then.
    /// </summary>
    private InputControllerAxis axesMask;

    /// <summary>
    /// Type.GUID yields the Guid attribute on the service class, so every controller reports its
    /// creating service's fixed id.
    /// </summary>
    private static readonly Guid _ControllerServiceId = typeof(JoystickControllerService).GUID;

    /// <summary>
    /// Идентификатор устройства.
    /// </summary>
    public Guid Id
    {
        get { return _Id; }
        private set { _Id = value; }
    }

    /// <summary>
    /// Идентификатор сервиса.
    /// </summary>
    public Guid ServiceGuid
    {
        get { return _ControllerServiceId; }
    }

    /// <summary>
    /// Имя устройства.
    /// </summary>
    public string Name
    {
        get { return _Name; }
        private set { _Name = value; }
    }

    /// <summary>
    /// Создает новый экземпляр класса.
    /// </summary>
    /// <param name="directInput">DIS компонента <see cref="DirectInput"/></param>
    /// <param name="id"><see cref="Id"/></param>
    /// <param name="name"><see cref="Name"/></param>
    public JoystickController(DirectInput directInput, Guid id, string name)
    {
        Id = id;
        Name = name;
        _DirectInput = directInput;
    }

    /// <summary>
    /// Инициализация устройства. Если возвращает false - устройство нельзя использовать.
    /// </summary>
    public bool TryInitialize()
    {
        try
        {
            // Id is the device instance guid; if the device cannot be opened this throws and the
            // catch returns false.
            _Joystick = new Joystick(_DirectInput, Id);

            // A repeated TryInitialize disposes the previous hidden window before creating
            // another.
            if (_HwndSource != null) _HwndSource.Dispose();
            // Zero style, position and size with a unique name; the window is never shown, only
            // its handle is used.
            var hwndSource = new HwndSource(0, 0, 0, 0, 0, Guid.NewGuid().ToString(), IntPtr.Zero);
            _HwndSource = hwndSource;
            // Background lets input be read while the application is not in the foreground;
            // Nonexclusive lets other programs use the device at the same time.
            _Joystick.SetCooperativeLevel(hwndSource.Handle, CooperativeLevel.Background | CooperativeLevel.Nonexclusive);

            foreach (var deviceObjectInstance in _Joystick.GetObjects())
            {
                if ((deviceObjectInstance.ObjectType & ObjectDeviceType.Axis) == 0) continue;
                if (deviceObjectInstance.ObjectTypeGuid == ObjectGuid.XAxis)
                {
                    axesMask |= InputControllerAxis.X;
                }
                else if (deviceObjectInstance.ObjectTypeGuid == ObjectGuid.YAxis)
                {
                    axesMask |= InputControllerAxis.Y;
                }
                else if (deviceObjectInstance.ObjectTypeGuid == ObjectGuid.ZAxis)
                {
                    axesMask |= InputControllerAxis.Zoom;
                }
                else if (deviceObjectInstance.ObjectTypeGuid == ObjectGuid.RotationalXAxis)
                {
                    axesMask |= InputControllerAxis.CamSwitch;
                }
                else if (deviceObjectInstance.ObjectTypeGuid == ObjectGuid.RotationalYAxis)
                {
                    axesMask |= InputControllerAxis.Stream;
                }
                else if (deviceObjectInstance.ObjectTypeGuid == ObjectGuid.RotationalZAxis)
                {
                    axesMask |= InputControllerAxis.Archive;
                }
                // Runs for every axis object, including ones that set no mask bit, so all polled
                // axis values fall in -100..100 and later divide by 100 into -1..1.
                _Joystick.GetObjectPropertiesById((int)deviceObjectInstance.ObjectType).SetRange(-100, 100);
            }

            return true;
        }
        catch (Exception e)
        {
            // Any failure, including in the axis loop, makes the device unusable to the caller.
            LoggerHolder.Logger.LogException(e, "Ошибка при инициализации джойстика");
            return false;                
        }            
    }

    /// <summary>
    /// Возвращает маску доступных осей устройства ввода.
    /// </summary>
    /// <returns>маска доступных осей. 1 - ось X, 2 - ось Y, 4 - ось Z, 8 - ось rotation X, 16 - ось rotation Y, 32 - ось rotation Z</returns>
    public InputControllerAxis GetAxesMask()
    {
        // Bits follow the object-to-axis mapping in TryInitialize, not the raw DirectInput axis
        // order.
        return axesMask;
    }

    /// <summary>
    /// Возвращает конфигурацию по-умолчанию для данного устройства.
    /// </summary>
    public List<KeyValuePair<HotInputCombination, ActionTypeBase>> GetDefaultConfiguration()
    {
        // Button numbers are the zero-based indices that DevicePolling raises: buttons 0 to 9 map
        // to presets 1 to 10 and button 10 to archive start/stop. The Stream and Archive axes get
        // no default action.
        return new List<KeyValuePair<HotInputCombination, ActionTypeBase>>
        {
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.X, AxisValueSign.Negative), new MoveLeftActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.X, AxisValueSign.Positive), new MoveRightActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Y, AxisValueSign.Negative), new MoveUpActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Y, AxisValueSign.Positive), new MoveDownActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Zoom, AxisValueSign.Negative), new ZoomInActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.Zoom, AxisValueSign.Positive), new ZoomOutActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.CamSwitch, AxisValueSign.Negative), new ArchiveNextFrameActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.CamSwitch, AxisValueSign.Positive), new ArchivePrevFrameActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(0), new PresetActionType(1)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(1), new PresetActionType(2)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(2), new PresetActionType(3)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(3), new PresetActionType(4)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(4), new PresetActionType(5)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(5), new PresetActionType(6)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(6), new PresetActionType(7)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(7), new PresetActionType(8)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(8), new PresetActionType(9)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(9), new PresetActionType(10)),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(10), new ArchiveStartStopActionType())
        };
    }

    /// <summary>
    /// Запустить прослушивывание.
    /// </summary>
    public void StartListen()
    {
        // The timer's due time is 0, so the first tick fires immediately and then every 30 ms on a
        // thread-pool thread.
        _Joystick.Acquire();
        _PollingTimer = new Timer(DevicePolling, null, 0, 30);
    }

    /// <summary>
    /// Остановить прослушивание.
    /// </summary>
    public void StopListen()
    {
        // Taking the lock waits for a tick in progress to finish; nulling the timer inside it
        // makes any tick that starts afterwards return early.
        lock (_PollLock)
        {
            _Joystick.Unacquire();
            if (_PollingTimer != null)
            {
                _PollingTimer.Dispose();
                _PollingTimer = null;
            }            
        }
    }

    /// <summary>
    /// Отсекает шумы от устройства ввода.
    /// </summary>
    /// <param name="axisValue">Значение оси.</param>
    /// <returns>сглаженное значение оси.</returns>
    private int AxisNormalize(int axisValue)
    {
        // Dead zone: values with magnitude below 5 become 0. For example 3 and -4 give 0, while 5
        // and -70 pass through unchanged.
        return axisValue == 0 || Math.Abs(axisValue) >= 5 ? axisValue : 0;
    }

    /// <summary>
    /// Метод для опроса устройства, регистрируемый в таймере.
    /// </summary>
    /// <param name="tag">Пользовательский парметр.</param>
    private void DevicePolling(object tag)
    {
        // Ticks run one at a time with StopListen; a tick after StopListen does nothing.
        lock (_PollLock)
        try
        {
            if (_PollingTimer == null) return;

            // Acquiring on every tick recovers access after the device was lost; a failed tick
            // returns without touching _PrevState, so the next good tick compares against the last
            // good state.
            if (_Joystick.Acquire().IsFailure) return;

            if (_Joystick.Poll().IsFailure) return;

            var joystickState = _Joystick.GetCurrentState();
            // GetCurrentState returns a state object, so its success is read from SlimDX's last
            // result instead.
            if (SlimDX.Result.Last.IsFailure) return;

            if (_PrevState == null)
            {
                _PrevState = joystickState;
                return;
            }

            var prevButtons = _PrevState.GetButtons();
            var newButtons = joystickState.GetButtons(); 

            for (var i = 0; i < prevButtons.Length; i++)
            {
                // Only transitions raise events: a button held down across ticks raises nothing
                // after its first press.
                if (prevButtons[i] != newButtons[i])
                {
                    if (newButtons[i])
                    {
                        RaiseButtonPressed(i);
                    }
                    else
                    {
                        RaiseButtonReleased(i);
                    }
                }
            } 

            // Holds only the axes whose dead-zoned value changed. For example raw X 50 after 0
            // adds X = 0.5; raw 3 after 0 adds nothing, since both are 0; raw 2 after 60 adds X =
            // 0.0, reporting the return to rest.
            var axesChangedDict = new Dictionary<InputControllerAxis, double>();
            var x = AxisNormalize(joystickState.X);
            if (AxisNormalize(_PrevState.X) != x)
                axesChangedDict.Add(InputControllerAxis.X, (x) / 100.0);

            var y = AxisNormalize(joystickState.Y);
            if (AxisNormalize(_PrevState.Y) != y)
                axesChangedDict.Add(InputControllerAxis.Y, (y) / 100.0);

            var zoom = AxisNormalize(joystickState.Z);
            if (AxisNormalize(_PrevState.Z) != zoom)
                axesChangedDict.Add(InputControllerAxis.Zoom, (zoom) / 100.0);

            var camSwitch = AxisNormalize(joystickState.RotationX);
            if (AxisNormalize(_PrevState.RotationX) != camSwitch)
                axesChangedDict.Add(InputControllerAxis.CamSwitch, (camSwitch) / 100.0);

            var stream = AxisNormalize(joystickState.RotationY);
            if (AxisNormalize(_PrevState.RotationY) != stream)
                axesChangedDict.Add(InputControllerAxis.Stream, (stream) / 100.0);

            var archive = AxisNormalize(joystickState.RotationZ);
            if (AxisNormalize(_PrevState.RotationZ) != archive)
                axesChangedDict.Add(InputControllerAxis.Archive, (archive) / 100.0);

            // No axis event is raised on a tick where nothing moved beyond the dead zone.
            if (axesChangedDict.Count != 0)
                RaiseAxesChanged(axesChangedDict);

            var prevPovControllers = _PrevState.GetPointOfViewControllers();
            var newPovControllers = joystickState.GetPointOfViewControllers();
            // Values are hundredths of a degree, and -1 means centred. Releasing the hat raises
            // nothing, but the centred state is stored, so pressing the same direction again
            // raises a new event.
            if (newPovControllers.Length > 0 && newPovControllers[0] != -1 && prevPovControllers[0] != newPovControllers[0])
            {
                // Only the four straight directions raise events; diagonals such as 4500 change
                // the stored state silently.
                if (newPovControllers[0] == 0)
                {
                    RaisePointOfView(PointOfView.Up);
                }
                else if (newPovControllers[0] == 18000)
                {
                    RaisePointOfView(PointOfView.Down);
                }
                else if (newPovControllers[0] == 27000)
                {
                    RaisePointOfView(PointOfView.Left);
                }
                else if (newPovControllers[0] == 9000)
                {
                    RaisePointOfView(PointOfView.Right);
                }
            }

            // Reached only when the whole comparison ran, so early returns keep the older
            // baseline.
            _PrevState = joystickState;
        }
        catch (DirectInputException ex)
        {
            // DirectInput errors are logged at debug level, since an unplugged device can fail on
            // every 30 ms tick; any other exception is logged as an error.
            LoggerHolder.Logger.LogDebugException(ex, "Ошибка при опросе джойстика");
        }
        catch (Exception ex)
        {
            LoggerHolder.Logger.LogException(ex, string.Empty);
        }
    }

    /// <summary>
    /// Освобождает ресурсы.
    /// </summary>
    public void Dispose()
    {
        // StopListen calls Unacquire on the joystick, so it runs only while one exists; nulling
        // the fields makes a second Dispose do nothing.
        if (_Joystick != null)
        {
            StopListen();
            _Joystick.Dispose();
            _Joystick = null;
        }
        if (_HwndSource != null)
        {
            _HwndSource.Dispose();
            _HwndSource = null;
        }
        GC.SuppressFinalize(this);
    }
}
