using Gardalor.InputControllers;
using SlimDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

/// <summary>
/// Обработчик событий DirectInput.
/// </summary>
[Guid("38AD65F2-B2EC-465B-ADF9-98FC0A4C8461")]
public class JoystickInputControllerService : IInputControllerService
{
    /// <summary>
    /// All controllers created by this service share this one DirectInput instance.
    /// </summary>
    private readonly DirectInput _directInput = new DirectInput();

    /// <summary>
    /// Возвращает список доступных джойстиков.
    /// </summary>
    /// <param name="isRunningOnMainMonitor">Признак запуска монитора на основном экране.</param>
    /// <returns>Список джойстиков.</returns>
    public async Task<IEnumerable<IInputController>> FindDevicesAsync(bool isRunningOnMainMonitor = true)
    {
        var joysticks = new List<JoystickInputController>();

        try
        {
            // SlimDX.DirectInput при недоступности устройства (сетевое хранилище или диск) приводит к
            // длительному ожиданию и падению сервиса платформы.
            var devices = await Task.Factory.StartNew<IList<DeviceInstance>>(FindDevices, TaskCreationOptions.LongRunning);

            foreach (var deviceInstance in devices)
            {
                var product = CreateController(deviceInstance);
                // если контроллер готов к работе - добавляем его в список
                if (product.Initialize()) joysticks.Add(product);
            }
        }
        catch (Exception e)
        {
            LoggerHolder.Logger.LogException(e, "Error while searching for Direct Input Controllers.");
        }

        return joysticks;
    }

    /// <summary>
    /// Создает объект устройства.
    /// </summary>
    /// <param name="deviceInstance">Информация об устройстве.</param>
    /// <returns>Объект устройства.</returns>
    private JoystickInputController CreateController(DeviceInstance deviceInstance)
    {
        // Для джойстиков VeldeDor
        if (VeldeDorJoystickController.PresetLabelPattern.Match(deviceInstance.ProductName).Success)
            return new VeldeDorJoystickController(_directInput, deviceInstance.InstanceGuid, deviceInstance.ProductName);

        // The device is opened by InstanceGuid. Two identical devices have different instance GUIDs,
        // so each one opens its own device.
        return new JoystickInputController(_directInput, deviceInstance.InstanceGuid, deviceInstance.ProductName);
    }

    /// <summary>
    /// Поиск устройств.
    /// </summary>
    /// <returns>Инстанции устройств.</returns>
    private IList<DeviceInstance> FindDevices()
    {
        // Only attached game controllers are listed.
        return _directInput.GetDevices(DeviceClass.GameControl,
            DeviceEnumerationFlags.AttachedOnly);
    }
}
