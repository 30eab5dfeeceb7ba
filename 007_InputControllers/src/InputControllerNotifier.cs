/*
 * Base class for controller sources that raise button press, button release, axis and
 * point-of-view events. Derived classes call the protected On methods, and each builds its event
 * argument inside a lambda and routes the handler call through InvokeUiAction. That helper runs
 * the call at once when there is no WPF application or the caller is already on the dispatcher
 * thread. Otherwise it queues the call on the application dispatcher, so subscribers run on the UI
 * thread.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.InputControllers;

#endregion

public abstract class InputControllerNotifier
{
    #region Event Button

    public event EventHandler<InputControllerButtonEventArg> ButtonPressed;

    protected void OnButtonPressed(int num)
    {
        // Copying the delegate to a local keeps a concurrent unsubscribe from setting it to null
        // between the check and the call.
        var handler = ButtonPressed;
        if (handler != null)
        {
            InvokeUiAction(() => handler(this, new InputControllerButtonEventArg(num)));
        }
    }

    #endregion

    #region Event Button

    public event EventHandler<InputControllerButtonEventArg> ButtonReleased;

    protected void OnButtonReleased(int num)
    {
        var handler = ButtonReleased;
        if (handler != null)
        {
            InvokeUiAction(() => handler(this, new InputControllerButtonEventArg(num)));
        }
    }

    #endregion

    #region Event Axis

    public event EventHandler<AxisStateChangedEventArg> AxisStateChanged;

    protected void OnAxisStateChanged(Dictionary<InputControllerAxis, double> dict)
    {
        var handler = AxisStateChanged;
        if (handler != null)
        {
            // The argument object is built inside the lambda, so a queued call builds it only when
            // the dispatcher runs it, from whatever the dictionary holds at that moment.
            InvokeUiAction(() => handler(this, new AxisStateChangedEventArg(dict)));
        }
    }

    #endregion

    #region Event PoW

    public event EventHandler<PointOfViewEventArg> PointOfViewChanged;

    protected void OnPointOfViewChanged(PointOfView pow)
    {
        var handler = PointOfViewChanged;
        if (handler != null)
        {
            InvokeUiAction(() => handler(this, new PointOfViewEventArg(pow)));
        }
    }

    #endregion

    private static void InvokeUiAction(Action action)
    {
        if (Application.Current == null || Thread.CurrentThread == Application.Current.Dispatcher.Thread)
        {
            action();
            return;
        }

        // BeginInvoke returns without waiting, so on this path the On methods do not block on the
        // UI thread.
        Application.Current.Dispatcher.BeginInvoke(action, SDKCommon.DefaultPluginDispatcherPriority);
    }
}
