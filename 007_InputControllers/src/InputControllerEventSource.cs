using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Gardalor;
using Gardalor.InputControllers;

/// <summary>
/// Абстрактный класс, содержащий реализацию механизма событий IInputController. Необходим для принудительного диспатчинга в UI поток.
/// </summary>
public abstract class InputControllerEventSource
{
    /// <summary>
    /// Событие, оповещающие о нажатии кнопки.
    /// </summary>
    public event EventHandler<InputControllerButtonEventArg> ButtonPressed;

    /// <summary>
    /// Событие, оповещающие о отжатии кнопки.
    /// </summary>
    public event EventHandler<InputControllerButtonEventArg> ButtonReleased;

    /// <summary>
    /// Событие, оповещающие об изменении положения какой-либо оси.
    /// </summary>
    public event EventHandler<AxisStateChangedEventArg> AxesChanged;

    /// <summary>
    /// Событие, оповещающие об изменении положения point of view.
    /// </summary>
    public event EventHandler<PointOfViewEventArg> PointOfViewChanged;

    protected void RaisePointOfView(PointOfView pointOfView)
    {
        // Copying the delegate first avoids a race with unsubscription between the null check and
        // the call.
        var handler = PointOfViewChanged;
        if (handler == null) return;
        // With no subscribers nothing is dispatched; otherwise handlers run later on the UI
        // thread, not inside the poll.
        Dispatch(() => handler.Invoke(this, new PointOfViewEventArg(pointOfView)));
    }

    protected void RaiseAxesChanged(Dictionary<InputControllerAxis, double> axis)
    {
        var handler = AxesChanged;
        if (handler == null) return;
        Dispatch(() => handler.Invoke(this, new AxisStateChangedEventArg(axis)));
    }

    protected void RaiseButtonPressed(int buttonNumber)
    {
        var handler = ButtonPressed;
        if (handler == null) return;
        Dispatch(() => handler.Invoke(this, new InputControllerButtonEventArg(buttonNumber)));
    }

    protected void RaiseButtonReleased(int buttonNumber)
    {
        var handler = ButtonReleased;
        if (handler == null) return;
        Dispatch(() => handler.Invoke(this, new InputControllerButtonEventArg(buttonNumber)));
    }

    /// <summary>
    /// Runs the action directly when there is no WPF application or when already on its dispatcher
    /// thread; otherwise it is queued with BeginInvoke and the caller does not wait.
    /// </summary>
    private static void Dispatch(Action action)
    {
        if (System.Windows.Application.Current != null 
            && System.Threading.Thread.CurrentThread != System.Windows.Application.Current.Dispatcher.Thread)
        {
            // Being asynchronous, events keep their order in the dispatcher queue, but handlers
            // may run after the polling thread has moved on.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(action, SDKCommon.DefaultPluginDispatcherPriority, null);
            return;
        }
        action();
    }
}
