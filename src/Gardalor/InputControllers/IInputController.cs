using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Gardalor.InputControllers.Actions;

namespace Gardalor.InputControllers
{
    /// <summary>
    /// An input device an operator steers cameras with (a joystick, a PTZ keyboard, a serial PTZ controller): it
    /// names itself, tells its axes and the actions its inputs default to, and once listening raises its buttons' and
    /// axes' changes.
    /// </summary>
    public interface IInputController : IDisposable
    {
        Guid Id { get; }

        string Name { get; }

        /// <summary>The axes the device reports.</summary>
        InputControllerAxis GetAxesMask();

        /// <summary>The actions the device's buttons and axis directions are bound to until the user binds others.</summary>
        List<KeyValuePair<HotInputCombination, ActionTypeBase>> GetDefaultConfiguration();

        void StartListen();

        void StopListen();

        event EventHandler<InputControllerButtonEventArg> ButtonPressed;

        event EventHandler<InputControllerButtonEventArg> ButtonReleased;

        event EventHandler<AxisStateChangedEventArg> AxisStateChanged;

        event EventHandler<PointOfViewEventArg> PointOfViewChanged;
    }

    /// <summary>
    /// A kind of input device the client looks for (a plug-in registers it by type through the host's
    /// RegisterInputControllerService): it finds the devices of its kind attached to the machine.
    /// </summary>
    public interface IInputControllerService
    {
        Task<IEnumerable<IInputController>> FindDevicesAsync(bool isRunningOnMainMonitor = true);
    }
}
