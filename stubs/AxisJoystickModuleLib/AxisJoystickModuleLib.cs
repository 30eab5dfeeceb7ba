// Stand-in for the COM type library of the vendor's joystick SDK module (AxisJoystickModule.dll, its USB joysticks,
// jog dials and keypads; Windows only): the handlers enumerate the devices the module is given (none on a machine
// without the SDK), and each device raises its moves and button presses once activated.
using System;
using System.Collections.Generic;

namespace AxisJoystickModuleLib
{
    public delegate void AxisChangeEventHandler(int sender, int x, int y, int z);

    public delegate void ButtonEventHandler(int sender, int buttonId);

    public delegate void ValueEventHandler(int sender, int value);

    /// <summary>A device of the module: its id, name, and whether it sends its events.</summary>
    public abstract class AxisDevice
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool IsActive { get; private set; }

        public void Activate() => IsActive = true;

        public void DeActivate() => IsActive = false;

        public event ButtonEventHandler ButtonDown;

        public event ButtonEventHandler ButtonUp;

        /// <summary>A button pressed or released on the device; raised only while it is active.</summary>
        public void RaiseButton(int buttonId, bool down)
        {
            var handler = down ? ButtonDown : ButtonUp;
            if (IsActive && handler != null)
                handler(Id, buttonId);
        }
    }

    public class AxisJoystick : AxisDevice
    {
        public string ProductGuid { get; set; }

        public int NbrButtons { get; set; }

        public int NbrAxes { get; set; }

        public event AxisChangeEventHandler AxisChange;

        public void RaiseAxisChange(int x, int y, int z)
        {
            if (IsActive && AxisChange != null)
                AxisChange(Id, x, y, z);
        }
    }

    public class AxisJogDial : AxisDevice
    {
        public event ValueEventHandler JogRotated;

        public event ValueEventHandler WheelChanged;

        public void RaiseJog(int value)
        {
            if (IsActive && JogRotated != null)
                JogRotated(Id, value);
        }

        public void RaiseWheel(int value)
        {
            if (IsActive && WheelChanged != null)
                WheelChanged(Id, value);
        }
    }

    public class AxisKeyPad : AxisDevice
    {
    }

    /// <summary>The devices the module finds, one list a kind.</summary>
    public static class AxisDevices
    {
        public static readonly List<AxisJoystick> Joysticks = new List<AxisJoystick>();
        public static readonly List<AxisJogDial> JogDials = new List<AxisJogDial>();
        public static readonly List<AxisKeyPad> KeyPads = new List<AxisKeyPad>();
    }

    public class AxisJoystickHandlerClass
    {
        public int EnumerateJoysticks() => AxisDevices.Joysticks.Count;

        public AxisJoystick GetJoystick(int index) => AxisDevices.Joysticks[index];
    }

    public class AxisJogDialHandlerClass
    {
        public int EnumerateJogDials() => AxisDevices.JogDials.Count;

        public AxisJogDial GetJogDial(int index) => AxisDevices.JogDials[index];
    }

    public class AxisKeyPadHandlerClass
    {
        public int EnumerateKeyPads() => AxisDevices.KeyPads.Count;

        public AxisKeyPad GetKeyPad(int index) => AxisDevices.KeyPads[index];
    }
}
