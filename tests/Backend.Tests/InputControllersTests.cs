using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Gardalor.InputControllers;
using Xunit;

namespace Backend.Tests
{
    // 007: the PTZ input controllers' plug-in, registered through the server's plug-in host, and its controllers turning
    // a device's input into the axes and buttons the client binds to camera actions.
    public class InputControllersTests
    {
        // The client makes each registered service and asks it for its devices: none attached here (no joystick under
        // /dev/input, no vendor module beside the program, no raw input). The serial controllers' finder asks WMI,
        // which Mono does not implement (it cannot be made here).
        [Fact]
        public void ServersPluginHostRegistersTheFourControllerServicesWhichFindNoDevicesHere()
        {
            var services = PluginFactory.GetDeviceRegistry().InputControllerServiceTypes;
            Assert.Equal(new[] { "AxisInputControllerService", "InputControllerFinder", "JoystickInputControllerService", "MelnonexKeyboardFinder" },
                services.Select(t => t.Name).OrderBy(n => n).ToArray());
            foreach (var type in services.Where(t => t.Name != "InputControllerFinder"))
            {
                var service = (IInputControllerService)Activator.CreateInstance(type, true);
                Assert.Empty(service.FindDevicesAsync().Result);
            }
        }

        // The Melnonex PTZ keyboard's keys as its controller hands them on: a direction key then a digit moves at that
        // speed, 0 leaves the move and its release stops the camera; R, a number on the pad and R again send the number plus 74, the button the controller's
        // default bindings give that preset; other keys are buttons. (The controllers raise their events on the WPF
        // dispatcher, which Mono lacks: the keyboard's handler is called here as the controller calls it.)
        [Fact]
        public void MelnonexKeyboardKeysBecomeMovesAndPresetCalls()
        {
            var pressed = new List<int>();
            var released = new List<int>();
            var states = new List<Dictionary<InputControllerAxis, double>>();
            var handler = new MelnonexPtzKeyboardHandler(pressed.Add, released.Add, states.Add);

            foreach (var key in new[] { Key.W, Key.D4, Key.D0, Key.R, Key.NumPad1, Key.R, Key.NumPad1, Key.NumPad2, Key.R, Key.F5 })
            {
                handler.HandleKeyPress(key);
                handler.HandleKeyRelease(key);
            }

            Assert.Equal(2, states.Count);
            Assert.Equal(0.5, states[0][InputControllerAxis.Y]);
            Assert.All(states[1].Values, v => Assert.Equal(0.0, v));
            Assert.Equal(new[] { (int)Key.D0 }, released);
            Assert.Equal(new[] { 75, 86, (int)Key.F5 }, pressed);
        }
    }
}
