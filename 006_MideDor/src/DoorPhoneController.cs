using System;

/// <summary>
/// Класс контроллера домофонной панели
/// </summary>
public class DoorPhoneController
{
    public const int CodeNone = 0;

    public const int CodeWarningBase = 1000;

    public const int CodeSpecialError = 1002;


    /// <summary>
    /// 1800000 ms, which is 30 minutes.
    /// </summary>
    private const int DoorOpenTimeoutMs = 1800000;

    /// <summary>
    /// Переменная для определения времени события
    /// </summary>
    private int _openTickCount;

    /// <summary>
    /// определитель открытия двери
    /// </summary>
    private bool _isDoorOpen;

    /// <summary>
    /// Событие срабатывания открытия двери
    /// </summary>
    public event EventHandler DoorOpened;

    /// <summary>
    /// Событие срабатывания закрытия двери
    /// </summary>
    public event EventHandler DoorClosed;


    /// <summary>
    /// Метод проверки сигнала
    /// </summary>
    /// <param name="b">Сигнал: true - замкнут false - разомкнут</param>
    public void UpdateInputState(bool b)
    {
        if (b)
        {
            if (_isDoorOpen)
                _openTickCount = Environment.TickCount;
            else
                OpenDoor();
            return;
        }

        if (_isDoorOpen && TickTimeout.IsTimedOut(_openTickCount, DoorOpenTimeoutMs))
        {
            CloseDoor();
        }
    }

    /// <summary>
    /// метод вызова отслеживания сигнала
    /// </summary>
    public void OpenDoor()
    {
        // The event is raised before the state is set, so handlers still see the previous state.
        RaiseDoorOpened();
        _isDoorOpen = true;
        _openTickCount = Environment.TickCount;
    }

    public void CloseDoor()
    {
        // The event is raised before the flag is cleared.
        RaiseDoorClosed();
        _isDoorOpen = false;
    }

    /// <summary>
    /// Метод срабатывания события открытия двери 
    /// </summary>
    private void RaiseDoorOpened()
    {
        DoorOpened?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Метод срабатывания события закрытия двери 
    /// </summary>
    private void RaiseDoorClosed()
    {
        DoorClosed?.Invoke(this, EventArgs.Empty);
    }
    // The members DoorPhoneStream and NetworkDigitalOutputsController call: the panel's call input
    // (the stream's input level 1) starts a call at the next Poll, which ends after the same 30 minutes as an open
    // door; OpenDoor raises the door-open handlers; the controller claims no output of its own.
    private Action _callStarted;
    private Action _callEnded;
    private Action _doorOpenRequested;
    private bool _callRequested;
    private bool _inCall;
    private int _callTickCount;

    public DoorPhoneController()
    {
        DoorOpened += (sender, e) => _doorOpenRequested?.Invoke();
    }

    public void AddCallStartedHandler(Action handler) { _callStarted += handler; }

    public void RemoveCallStartedHandler(Action handler) { _callStarted -= handler; }

    public void AddCallEndedHandler(Action handler) { _callEnded += handler; }

    public void RemoveCallEndedHandler(Action handler) { _callEnded -= handler; }

    public void AddDoorOpenHandler(Action handler) { _doorOpenRequested += handler; }

    public void RemoveDoorOpenHandler(Action handler) { _doorOpenRequested -= handler; }

    public void Reset()
    {
        _callRequested = true;
    }

    public void Poll()
    {
        if (_callRequested)
        {
            _callRequested = false;
            _inCall = true;
            _callTickCount = Environment.TickCount;
            _callStarted?.Invoke();
        }
        else if (_inCall && TickTimeout.IsTimedOut(_callTickCount, DoorOpenTimeoutMs))
        {
            _inCall = false;
            _callEnded?.Invoke();
        }
    }

    public bool HandlesOutput(int outputIndex)
    {
        return false;
    }
}
