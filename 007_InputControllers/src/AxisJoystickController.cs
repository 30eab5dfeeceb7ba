using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor.InputControllers;
using Gardalor.InputControllers.Actions;
using AxisJoystickModuleLib;
using InputControllers.Melnonex.RawInput;
using RawInput.Enums;
using Timer = System.Threading.Timer;

/// <summary>
/// Exposes one vendor device (joystick, jog dial or keypad) as a generic input controller: axis
/// moves become normalized axis events and button IDs are shifted into one shared numbering.
/// </summary>
public class AxisJoystickController : InputControllerNotifier, IInputController
{
    private readonly AxisJoystick _joystick;
    private readonly AxisJogDial _jogDial;
    private readonly AxisKeyPad _keyPad;

	// Значения осей для качалки
	private int _joystickX;
	private int _joystickY;
	private int _joystickZ;
	// Внутреннее состояние
	private readonly int _keypadOffset;                        // Смещение для кнопок клавиатуры [IKeyPad]
	private readonly int _jogCircleOffset;                     // Смещение для кнопок окружности  [IJogDial]

    private Guid _id;
    public Guid Id
    {
        get { return _id; }
        private set { _id = value; }
    }

    public Guid TypeId { get { return _dummyInputGuid; } }

    private string _name;
    public string Name
    {
        get { return _name; }
        private set { _name = value; }
    }

    private readonly Guid _dummyInputGuid = typeof(AxisInputControllerService).GUID;

    public AxisJoystickController(AxisJoystick joystick, AxisJogDial jogDial, AxisKeyPad keyPad)
    {
        // Only the first non-null device sets Id and Name; when several are passed, the joystick
        // wins, then the jog dial.
        if (joystick != null)
        {
            Id = Guid.Parse(joystick.ProductGuid);
            Name = joystick.Name + " [SDK-Joystick]";
            _joystick = joystick;

            // Keypad buttons are numbered after the joystick's own buttons, so a joystick with 16
            // buttons puts keypad button 0 at ID 16.
            _keypadOffset = joystick.NbrButtons;
        }
        else if (jogDial != null)
        {
            Id = Guid.Parse(@"1C775686-DE99-4344-ABCC-C8F59A2ACCE5"); // Предопределённый ID для Jog Dial
            Name = jogDial.Name + " [SDK-JogDial]";

            // Jog dial circle buttons start 6 past the keypad offset; with no joystick the offset
            // is 0, so circle button 0 becomes ID 6.
            _jogCircleOffset = 6;
        }
        else if (keyPad != null)
        {
            Id = Guid.Parse(@"461536C7-A8B1-4D2F-952F-BF1FD5F8E9B2");  // Предопределённый ID для Key Pad
            Name = keyPad.Name + " [SDK-Keypad]";
        }
        // The jog dial and keypad are kept even when a joystick was given, so their handlers still
        // apply the joystick's offset.
        _jogDial = jogDial;
        _keyPad = keyPad;
        if (jogDial != null)
            _jogCircleOffset = 6;
    }

    /// <summary>
    /// Reports which axes this controller can send; joystick axes follow its axis count, X then Y
    /// then Z.
    /// </summary>
    public InputControllerAxis GetAxesMask()
    {
        InputControllerAxis axesMask = 0;

        if (_joystick != null)
        {
            int axesCount = _joystick.NbrAxes;

            if (axesCount > 0)
                axesMask |= InputControllerAxis.AxisX;
            if (axesCount > 1)
                axesMask |= InputControllerAxis.AxisY;
            if (axesCount > 2)
                axesMask |= InputControllerAxis.AxisZ;
        }
        
        // Jog Dial использует фиксированные оси
        if (_jogDial != null)
            axesMask |= InputControllerAxis.DialRotation | InputControllerAxis.DialWheel;

        return axesMask;
    }

    /// <summary>
    /// Default bindings from axis directions and button IDs to actions. Button IDs here are in the
    /// shifted numbering used by the button handlers, not raw device IDs.
    /// </summary>
    public List<KeyValuePair<HotInputCombination, ActionTypeBase>> GetDefaultConfiguration()
    {
        return new List<KeyValuePair<HotInputCombination, ActionTypeBase>>
        {
            // Джойстик
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisX, AxisValueSign.Positive), new MoveLeftActionType()),          // Вправо
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisX, AxisValueSign.Negative), new MoveRightActionType()),         // Влево
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisY, AxisValueSign.Positive), new MoveUpActionType()),            // Вверх
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisY, AxisValueSign.Negative), new MoveDownActionType()),          // Вниз
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisZ, AxisValueSign.Positive), new ZoomOutActionType()),           // Отдалить
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.AxisZ, AxisValueSign.Negative), new ZoomInActionType()),            // Приблизить

            // Jog Dial
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.DialRotation, AxisValueSign.Negative), new ArchiveNextFrameActionType()),     // Следующий кадр в архиве
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.DialRotation, AxisValueSign.Positive), new ArchivePrevFrameActionType()),        // Предыдущий кадр в архиве
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.DialWheel, AxisValueSign.Negative), new PlayArchiveForwardActionType()),    // Прогрессивная перемотка вперёд архива
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(InputControllerAxis.DialWheel, AxisValueSign.Positive), new PlayArchiveBackwardActionType()),   // Прогрессивная перемотка назад архива

            // Остальные кнопки
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(12), new SwitchManualRecordActionType()),                 // Ручная запись
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(18), new FullscreenModeActionType()),                     // Полноэкранный режим
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(21), new SwitchToExpertModeActionType()),                  // Режим эксперта
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(22), new UserAlarmActionType()),                          // Стать источником тревоги
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(16), new SelectRightChannelActionType(false)),             // Выбор следующего канала
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(19), new SwitchChannelModeActionType()),                   // Разбить канал пополам
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(0), new AutoFocusActionType()),                           // Автофокус
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(1), new FocusNearActionType()),                           // В фокус - ближе
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(2), new FocusFarActionType()),                            // В фокус - дальше

            // Пресеты
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(7), new PresetActionType(1)),        // Пресет 1
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(8), new PresetActionType(2)),        // Пресет 2
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(9), new PresetActionType(3)),        // Пресет 3
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(11), new PresetActionType(5)),       // Пресет 5
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(12), new PresetActionType(6)),       // Пресет 6
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(13), new PresetActionType(7)),       // Пресет 7
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(14), new PresetActionType(8)),       // Пресет 8
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(15), new PresetActionType(9)),       // Пресет 9
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(6), new PresetActionType(10)),       // Пресет 10

            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.CONTROL, 7), new SetTourActionType(1)), // Сделать пресет 1 туром
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.CONTROL, 8), new SetTourActionType(2)), // Сделать пресет 2 туром
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.CONTROL, 9), new SetTourActionType(3)), // Сделать пресет 3 туром
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.CONTROL, 10), new SetTourActionType(4)), // Сделать пресет 4 туром
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.CONTROL, 11), new SetTourActionType(5)), // Сделать пресет 5 туром
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.CONTROL, 12), new SetTourActionType(6)), // Сделать пресет 6 туром
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.CONTROL, 13), new SetTourActionType(7)), // Сделать пресет 7 туром
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.CONTROL, 14), new SetTourActionType(8)), // Сделать пресет 8 туром
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.CONTROL, 15), new SetTourActionType(9)), // Сделать пресет 9 туром
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.CONTROL, 6), new SetTourActionType(10)), // Сделать пресет 10 туром

            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.SHIFT, 7), new SecMapSwitcherActionType(1)), // Переключить карты SecMap на первый пресет
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.SHIFT, 8), new SecMapSwitcherActionType(2)), // Переключить карты SecMap на второй пресет
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.SHIFT, 9), new SecMapSwitcherActionType(3)), // Переключить карты SecMap на третий пресет
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.SHIFT, 10), new SecMapSwitcherActionType(4)), // Переключить карты SecMap на четвёртый пресет
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.SHIFT, 11), new SecMapSwitcherActionType(5)), // Переключить карты SecMap на пятый пресет
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.SHIFT, 12), new SecMapSwitcherActionType(6)), // Переключить карты SecMap на шестой пресет
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.SHIFT, 13), new SecMapSwitcherActionType(7)), // Переключить карты SecMap на седьмой пресет
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.SHIFT, 14), new SecMapSwitcherActionType(8)), // Переключить карты SecMap на восьмой пресет
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.SHIFT, 15), new SecMapSwitcherActionType(9)), // Переключить карты SecMap на девятый пресет
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination((int) VirtualKeys.SHIFT, 6), new SecMapSwitcherActionType(10)), // Переключить карты SecMap на десятый пресет

            // Управление таймлайном в архиве
            new KeyValuePair<HotInputCombination, ActionTypeBase>(new HotInputCombination(10), new ArchiveStartStopActionType()),
        };
    }

    /// <summary>
    /// Обработка изменения координат качалки
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="joystickX"></param>
    /// <param name="joystickY"></param>
    /// <param name="joystickZ"></param>
    private void _joystick_AxisChange(int sender, int joystickX, int joystickY, int joystickZ)
    {
        // Only axes whose raw value changed are reported, so an event can carry one, two or three
        // axes.
        var currentAxesValues = new Dictionary<InputControllerAxis, double>(3);
        
        if (_joystickX != joystickX)
        {
            // Raw values are divided by 1000, so a raw 1000 becomes 1.0 and a raw -500 becomes
            // -0.5.
            currentAxesValues.Add(InputControllerAxis.AxisX, joystickX / 1000d);
            _joystickX = joystickX;
        }
        if (_joystickY != joystickY)
        {
            currentAxesValues.Add(InputControllerAxis.AxisY, joystickY / 1000d);
            _joystickY = joystickY;
        }
        if (_joystickZ != joystickZ)
        {
            currentAxesValues.Add(InputControllerAxis.AxisZ, joystickZ / 1000d);
            _joystickZ = joystickZ;
        }

        // No event is raised when all three axes repeat their last values.
        if (currentAxesValues.Count > 0)
            OnAxisStateChanged(currentAxesValues);
    }

    private void _jogDial_JogRotated(int sender, int clockwise)
    {
        // jogRotation меняется от 0 при остановке до 7 при резком вращении вправо и до 8 при резком вращении
        // влево. Нормализуем значение в интервал от -1 до +1
        double divider = clockwise > 0 ? 7 : 8;
        // Example: a raw 7 gives 1.0, a raw 3 gives about 0.43, and 0 gives 0.
        double normalValue = clockwise / divider;

        // The rotation speed is reported as DialWheel, while wheel steps are reported as
        // DialRotation; the default mappings rely on this pairing.
        var currentAxesValues = new Dictionary<InputControllerAxis, double>
        {
            { InputControllerAxis.DialWheel, normalValue }
        };

        OnAxisStateChanged(currentAxesValues);
    }

    /// <summary>
    /// Обработка изменения положения колёсика JogDial'а
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="value"></param>
    private void _jogDial_WheelChanged(int sender, int value)
    {
        // The raw step value is passed through unscaled.
        var currentAxesValues = new Dictionary<InputControllerAxis, double>
        {
            { InputControllerAxis.DialRotation, value },
        };
        OnAxisStateChanged(currentAxesValues);
        // A second event right after resets DialRotation to 0, so each step acts as a single pulse
        // rather than a held deflection.
        currentAxesValues = new Dictionary<InputControllerAxis, double>
        {
            { InputControllerAxis.DialRotation, 0 },
        };
        OnAxisStateChanged(currentAxesValues);
    }

    /// <summary>
    /// Обработка нажатия кнопок джойстика
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="buttonID"></param>
    private void _joystick_ButtonDown(int sender, int buttonID)
	{
		// Joystick buttons keep their raw IDs, so they occupy the lowest part of the shared
		// numbering.
		OnButtonPressed(buttonID);
	}

    /// <summary>
    /// Обработка отпускания кнопок джойстика
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="buttonID"></param>
    private void _joystick_ButtonUp(int sender, int buttonID)
	{
		OnButtonReleased(buttonID);
	}

	/// <summary>
	/// Обработка нажатия кнопок окружности
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="buttonID"></param>
	private void _jogDial_ButtonDown(int sender, int buttonID)
	{
		// Same shift as on release, so a press and its release share one ID.
		OnButtonPressed(_keypadOffset + _jogCircleOffset + buttonID);
	}

	/// <summary>
	/// Обработка отпускания кнопок окружности
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="buttonID"></param>
	private void _jogDial_ButtonUp(int sender, int buttonID)
	{
		OnButtonReleased(_keypadOffset + _jogCircleOffset + buttonID);
	}

	/// <summary>
	/// Обработка нажатия кнопок клавиатуры
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="buttonID"></param>
	private void _keyPad_ButtonDown(int sender, int buttonID)
	{
		// Same shift as on release, so a press and its release share one ID.
		OnButtonPressed(_keypadOffset + buttonID);
	}

	/// <summary>
	/// Обработка отпускания кнопок клавиатуры
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="buttonID"></param>
	private void _keyPad_ButtonUp(int sender, int buttonID)
	{
		OnButtonReleased(_keypadOffset + buttonID);
	}

	/// <summary>
	/// Освобождение ресурсов объекта соединения
	/// </summary>
	public void Dispose()
	{
        // Disposing stops listening; the device objects themselves are not released here.
        StopListen();
	}

    #region Implementation of IInputController

    /// <summary>
    /// Takes the devices' moves and presses; the service switches a device on when the first controller using it
    /// starts listening (AxesChanged).
    /// </summary>
    public void StartListen()
    {
        if (_joystick != null)
        {
            _joystick.AxisChange += _joystick_AxisChange;
            _joystick.ButtonDown += _joystick_ButtonDown;
            _joystick.ButtonUp += _joystick_ButtonUp;
        }
        if (_jogDial != null)
        {
            _jogDial.JogRotated += _jogDial_JogRotated;
            _jogDial.WheelChanged += _jogDial_WheelChanged;
            _jogDial.ButtonDown += _jogDial_ButtonDown;
            _jogDial.ButtonUp += _jogDial_ButtonUp;
        }
        if (_keyPad != null)
        {
            _keyPad.ButtonDown += _keyPad_ButtonDown;
            _keyPad.ButtonUp += _keyPad_ButtonUp;
        }
        OnAxesChanged();
    }

    /// <summary>
    /// Stops taking the devices' events; the service switches a device off when its last controller stops
    /// (ButtonsChanged).
    /// </summary>
    public void StopListen()
    {
        if (_joystick != null)
        {
            _joystick.AxisChange -= _joystick_AxisChange;
            _joystick.ButtonDown -= _joystick_ButtonDown;
            _joystick.ButtonUp -= _joystick_ButtonUp;
        }
        if (_jogDial != null)
        {
            _jogDial.JogRotated -= _jogDial_JogRotated;
            _jogDial.WheelChanged -= _jogDial_WheelChanged;
            _jogDial.ButtonDown -= _jogDial_ButtonDown;
            _jogDial.ButtonUp -= _jogDial_ButtonUp;
        }
        if (_keyPad != null)
        {
            _keyPad.ButtonDown -= _keyPad_ButtonDown;
            _keyPad.ButtonUp -= _keyPad_ButtonUp;
        }
        OnButtonsChanged();
    }

    public event EventHandler AxesChanged;

    protected void OnAxesChanged()
    {
        EventHandler handler = AxesChanged;
        // The handler is copied to a local first, so an unsubscribe on another thread between the
        // check and the call cannot leave it null.
        if (handler != null) handler(this, EventArgs.Empty);
    }

    public event EventHandler ButtonsChanged;

    protected void OnButtonsChanged()
    {
        EventHandler handler = ButtonsChanged;
        if (handler != null) handler(this, EventArgs.Empty);
    }
    #endregion
}
