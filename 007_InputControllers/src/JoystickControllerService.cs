using System;
using System.Collections.Generic;
using SlimDX.DirectInput;
using Gardalor.InputControllers;

/// <summary>
/// Идентификатор сервиса.
/// В реальной реализации плагина не должно быть рассинхронизации GUID. Чтобы обеспечить добавление и удаление плагинов в рантайме, необходимо сделать так, чтобы GUID оставался инвариантным
/// </summary>
[System.Runtime.InteropServices.Guid("38AD65F2-B2EC-465B-ADF9-98FC0A4C8461")]
public class JoystickControllerService : IInputControllerService
{
    /// <summary>
    /// DIS компоненты SlimDX.
    /// </summary>
    private readonly DirectInput _DirectInput = new SlimDX.DirectInput.DirectInput();

    /// <summary>
    /// Получить список доступных устройств ввода.
    /// </summary>
    public IEnumerable<IInputController> FindDevices()
    {
        // Devices that fail initialization are left out, so an empty list means no usable
        // controller.
        List<JoystickController> result = new List<JoystickController>();
        // AttachedOnly skips controllers that are registered but not plugged in.
        foreach (var device in _DirectInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
        {
            // InstanceGuid is passed as the device id, so two identical controllers get distinct ids.
            JoystickController joystick = new JoystickController(_DirectInput, device.InstanceGuid, device.ProductName);
            if (joystick.TryInitialize())
            {
                result.Add(joystick);
            }
        }
        return result;
    }
}
