using System;
using System.Collections.Generic;

namespace Gardalor.InputControllers
{
    /// <summary>A button of an input device pressed or released.</summary>
    public class InputControllerButtonEventArg : EventArgs
    {
        public InputControllerButtonEventArg(int buttonNumber)
        {
            ButtonNumber = buttonNumber;
        }

        public int ButtonNumber { get; }
    }

    /// <summary>The axes of an input device that changed and their values (-1 to 1 for a stick's deflection).</summary>
    public class AxisStateChangedEventArg : EventArgs
    {
        public AxisStateChangedEventArg(Dictionary<InputControllerAxis, double> axesValues)
        {
            AxesValues = axesValues;
        }

        public Dictionary<InputControllerAxis, double> AxesValues { get; }
    }

    /// <summary>An input device's hat switch pressed in a direction.</summary>
    public class PointOfViewEventArg : EventArgs
    {
        public PointOfViewEventArg(PointOfView pointOfView)
        {
            PointOfView = pointOfView;
        }

        public PointOfView PointOfView { get; }
    }
}
