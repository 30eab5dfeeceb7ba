using Gardalor.InputControllers;
using Gardalor.InputControllers.Actions;
using SlimDX;
using SlimDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Interop;

/// <summary>
/// Представляет объект для работы с контроллерами управления: джойстиком, миди-контроллером.
/// </summary>
public class JoystickInputController : InputControllerNotifier, IInputController, IDisposable
{
    /// <summary>
    /// Глобальный экземпляр DirectInput. Позволяет получить доступ к устройствам ввода.
    /// </summary>
    private readonly DirectInput _directInput;
    /// <summary>
    /// Объект управления: геймпад, миди-контроллер и т.д.
    /// </summary>
    private Joystick _joystick;
    /// <summary>
    /// Предыдущее состояние объекта управления.
    /// </summary>
    private JoystickState _previousState;
    /// <summary>Таймер для регулярного опроса устройства.</summary>
    private Timer _pollTimer;
    /// <summary>Синхронизирует обращения к устройству при опросе, остановке и освобождении.</summary>
    private readonly object _pollLock = new object();
    /// <summary>Скрытое окно, дескриптор которого используется для уровня взаимодействия устройства.</summary>
    private IDisposable _hwndSource;
    /// <summary>
    /// Уникальный идентификатор объекта управления.
    /// </summary>
    private readonly Guid _id;

    /// <summary>
    /// Уникальный идентификатор объекта управления.
    /// </summary>
    public Guid Id { get { return _id; } }

    /// <summary>
    /// Идентификатор типа контроллера
    /// </summary>
    public Guid ServiceGuid { get { return _serviceGuid; } }

    /// <summary>
    /// Наименование объекта управления.
    /// </summary>
    private string _name;
    /// <summary>
    /// Наименование объекта управления.
    /// </summary>
    public string Name
    {
        get { return _name; }
        protected set { _name = value; }
    }

    /// <summary>
    /// Маска поддерживаемых осей.
    /// </summary>
    private InputControllerAxis _axesMask;

    /// <summary>
    /// Идентификатор сервиса, создающего джойстики.
    /// </summary>
    private readonly Guid _serviceGuid = typeof(JoystickInputControllerService).GUID;

    /// <summary>
    /// Инициализирует экземпляр класса.
    /// </summary>
    /// <param name="directInput">Экземпляр DirectInput, необходимый для работы с контроллером.</param>
    /// <param name="id">Уникальный идентификатор управляющего объекта.</param>
    /// <param name="name">Имя управляющего объекта (строка которую видит пользователь).</param>
    public JoystickInputController(DirectInput directInput, Guid id, string name)
    {
        _id = id;
        // The suffix sets the display name apart from controllers created by other services.
        Name = name + " [DirectInput]";

        _directInput = directInput;
    }

    /// <summary>
    /// Настраивает внутренние поля класса перед использованием.
    /// </summary>
    /// <returns>Истина - если устройство инициализировано, иначе ложь.</returns>
    public bool Initialize()
    {
        try
        {
            _joystick = new Joystick(_directInput, Id);

            // DirectInput needs a window handle for the cooperative level. A hidden zero-size
            // window with a unique name provides one without any visible UI. Nonexclusive and
            // Background let the device be read while the application has no focus and let other
            // programs share it.
            _hwndSource?.Dispose();
            var hwndSource = new HwndSource(0, 0, 0, 0, 0, Guid.NewGuid().ToString(), IntPtr.Zero);
            _hwndSource = hwndSource;
            _joystick.SetCooperativeLevel(hwndSource.Handle,
                CooperativeLevel.Nonexclusive | CooperativeLevel.Background);

            // Настройка параметров осей
            foreach (var i in _joystick.GetObjects())
            {
                // Обрабатываем только оси
                if ((i.ObjectType & ObjectDeviceType.Axis) != 0)
                {
                    if (i.ObjectTypeGuid == ObjectGuid.XAxis) _axesMask |= InputControllerAxis.AxisX;
                    else if (i.ObjectTypeGuid == ObjectGuid.YAxis) _axesMask |= InputControllerAxis.AxisY;
                    else if (i.ObjectTypeGuid == ObjectGuid.ZAxis) _axesMask |= InputControllerAxis.AxisZ;
                    else if (i.ObjectTypeGuid == ObjectGuid.RotationalXAxis) _axesMask |= InputControllerAxis.AxisR;
                    else if (i.ObjectTypeGuid == ObjectGuid.RotationalYAxis) _axesMask |= InputControllerAxis.AxisU;
                    else if (i.ObjectTypeGuid == ObjectGuid.RotationalZAxis) _axesMask |= InputControllerAxis.AxisV;

                    // Every axis is limited to -100..100 so that dividing by 100 during polling
                    // yields -1.0..1.0. This applies to all axes, including ones not mapped into
                    // the mask.
                    _joystick.GetObjectPropertiesById((int)i.ObjectType).SetRange(-100, 100);
                }
            }

            return true;
        }
        catch (Exception e)
        {
            LoggerHolder.Logger.LogException(e, "Ошибка при инициализации джойстика");
            return false;
        }
    }

    /// <summary>
    /// Получает маску поддерживаемых осей.
    /// </summary>
    /// <returns>Битовая маска поддерживаемых осей контроллером.</returns>
    public InputControllerAxis GetAxesMask()
    {
        return _axesMask;
    }

    /// <summary>
    /// Создаёт и заполняет настройки управления по умолчанию.
    /// </summary>
    /// <returns>Список пар, где ключ - это комбинация горячих кнопок, а значение - тип действия.</returns>
    public virtual List<KeyValuePair<HotInputCombination, ActionTypeBase>> GetDefaultConfiguration()
    {
        // A new list is built on every call, so callers can modify it freely.
        return new List<KeyValuePair<HotInputCombination, ActionTypeBase>>
        {
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisX, AxisValueSign.Positive), new MoveLeftActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisX, AxisValueSign.Negative), new MoveRightActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisY, AxisValueSign.Positive), new MoveUpActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisY, AxisValueSign.Negative), new MoveDownActionType()),

            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisZ, AxisValueSign.Positive), new ZoomInActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisZ, AxisValueSign.Negative), new ZoomOutActionType()),

            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisR, AxisValueSign.Positive), new ArchiveNextFrameActionType()),
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisR, AxisValueSign.Negative), new ArchivePrevFrameActionType()),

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
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(10), new ArchiveStartStopActionType()),
        };
    }

    /// <summary>
    /// Начинает опрос устройства.
    /// </summary>
    public void StartListen()
    {
        // Получаем контроль над управляющим объектом
        _joystick.Acquire();
        // Событийная модель SlimDx имеет 1 серьезную проблему:
        // 
        // Значения событий возникают только в том случае, когда их значение меняется.
        // Для того что бы наш джойстик позволил "не меняя положения" держать «ногу в повороте»
        // нужно опрашивать устройство перманентно.

        _pollTimer = new Timer(OnPollTimer, null, 0, 30);
    }

    /// <summary>
    /// Останавливает опрос устройства.
    /// </summary>
    public void StopListen()
    {
        #region Разрыв связи.

        // Unacquire and timer disposal run under the poll lock, so a tick in progress finishes
        // its device access first and later ticks skip the device.
        lock (_pollLock)
        {
            _joystick.Unacquire();
            _pollTimer?.Dispose();
            _pollTimer = null;
        }

        #endregion
    }

    /// <summary>
    /// Возвращает 0, если значение меньше 5. Используется для джойстиков, которые не выдают строго нулевое значение при отклонении оси X/Y.
    /// </summary>
    /// <param name="value">Значение.</param>
    /// <returns>Сглаженное значение.</returns>
    private int FilterDeadZone(int value)
    {
        // Values within ±4 are treated as rest, so a stick that settles at 3 instead of 0 reports
        // no movement. 5 and above pass through unchanged.
        if (value != 0 && Math.Abs(value) < 5) return 0;
        return value;
    }

    /// <summary>
    /// Вызывается по таймеру - опрашивает джойстик.
    /// </summary>
    private void OnPollTimer(object state)
    {
        try
        {
            JoystickState nState;
            lock (_pollLock)
            {
                // если опрос остановлен или устройство освобождено, пропускаем такт
                if (_pollTimer == null || _joystick == null) return;

                // если не можем установить соединение, пропускаем такт
                if (_joystick.Acquire().IsFailure) return;

                if (_joystick.Poll().IsFailure) return;

                nState = _joystick.GetCurrentState();

                // если получить состояние не удалось, пропускаем такт
                if (Result.Last.IsFailure) return;
            }

            // эту проверку стоит сделать тут, ибо джойстик может быть еще не настроен
            if (_previousState == null)
            {
                _previousState = nState;
                return;
            }

            #region Обработка хот-кнопок.
            var oldButtonsState = _previousState.GetButtons();
            var newButtonsState = nState.GetButtons();
            var oLength = oldButtonsState.Length;
            // The loop runs over the previous state's button count and indexes the new array with
            // the same index, so both states must come from the same device layout.
            for (int io = 0; io < oLength; io++)
            {
                // значение кнопки изменилось
                if (oldButtonsState[io] != newButtonsState[io])
                {
                    if (newButtonsState[io])
                    {
                        OnButtonPressed(io);
                    }
                    else
                    {
                        OnButtonReleased(io);
                    }
                }
            }
            #endregion

            #region Обработка осей.
            // The capacity of 6 matches the six axes checked below. Only axes whose filtered value
            // changed are included, and one event carries all of them together.
            var axesChangeEvents = new Dictionary<InputControllerAxis, double>(6);

            var nx = FilterDeadZone(nState.X);
            // Both previous and new values go through the same filter, so a drift from 2 to 4 is
            // not a change. The reported value is the range-limited integer scaled to -1.0..1.0;
            // for example 50 becomes 0.5.
            if (FilterDeadZone(_previousState.X) != nx)
                axesChangeEvents.Add(InputControllerAxis.AxisX, nx / 100.0d);

            var ny = FilterDeadZone(nState.Y);
            if (FilterDeadZone(_previousState.Y) != ny)
                axesChangeEvents.Add(InputControllerAxis.AxisY, ny / 100.0d);

            var nz = FilterDeadZone(nState.Z);
            if (FilterDeadZone(_previousState.Z) != nz)
                axesChangeEvents.Add(InputControllerAxis.AxisZ, nz / 100.0d);

            var nr = FilterDeadZone(nState.RotationX);
            if (FilterDeadZone(_previousState.RotationX) != nr)
                axesChangeEvents.Add(InputControllerAxis.AxisR, nr / 100.0d);

            var nu = FilterDeadZone(nState.RotationY);
            if (FilterDeadZone(_previousState.RotationY) != nu)
                axesChangeEvents.Add(InputControllerAxis.AxisU, nu / 100.0d);

            var nv = FilterDeadZone(nState.RotationZ);
            if (FilterDeadZone(_previousState.RotationZ) != nv)
                axesChangeEvents.Add(InputControllerAxis.AxisV, nv / 100.0d);

            if (axesChangeEvents.Count != 0)
                OnAxisStateChanged(axesChangeEvents);

            #endregion

            #region Обработка POV осей.
            var oPov = _previousState.GetPointOfViewControllers();
            var nPov = nState.GetPointOfViewControllers();

            // Only the first hat switch is read, and the centred position (-1) is ignored, so
            // releasing the hat raises no event. Angles are in hundredths of a degree clockwise
            // from up, so only the four exact cardinal values map to a direction; diagonals such
            // as 4500 are dropped. An unchanged angle raises nothing, even while the hat is held.
            if (nPov.Length != 0 && nPov[0] != -1 && oPov[0] != nPov[0])
            {
                if (nPov[0] == 0)
                {
                    OnPointOfViewChanged(PointOfView.Up);
                }
                else if (nPov[0] == 18000)
                {
                    OnPointOfViewChanged(PointOfView.Down);
                }
                else if (nPov[0] == 27000)
                {
                    OnPointOfViewChanged(PointOfView.Left);
                }
                else if (nPov[0] == 9000)
                {
                    OnPointOfViewChanged(PointOfView.Right);
                }
            }
            #endregion

            // This runs only after all events for the tick have been raised. An exception earlier
            // in the method leaves the old state, so the same change is detected again on the next
            // tick.
            _previousState = nState;
        }
        catch (DirectInputException e)
        {
            // Потерял доступ к устройству
            LoggerHolder.Logger.LogDebugException(e, "Ошибка при опросе джойстика");
            return;
        }
        catch (Exception e)
        {
            // Отловим какие еще могут быть случаные ошибки во время исполнения
            LoggerHolder.Logger.LogException(e, String.Empty);
        }
    }

    /// <summary>
    /// Delete objects.
    /// </summary>
    public void Dispose()
    {
        // StopListen is called only when the joystick exists, because it dereferences _joystick.
        // Repeated calls do nothing once the field is null.
        if (_joystick != null)
        {
            StopListen();
            lock (_pollLock)
            {
                _joystick.Dispose();
                _joystick = null;
            }
        }

        _hwndSource?.Dispose();
        _hwndSource = null;

        GC.SuppressFinalize(this);
    }
}
