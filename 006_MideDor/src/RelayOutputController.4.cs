/*
 * Reads a device's input and relay output counts and relays, and sets relay states. LoadIoInfo
 * must run first, since it initializes the device and fills _relayOutputs, which SetRelayState
 * indexes. It switches monostable relays to bistable, so a set state holds instead of returning
 * after a delay.
 */
using System;
using Basic;
using Basic.Utils.Network;
using MideDor.OnvifDeviceManagment;
using MideDor.DevCon;
using MideDor.DevCon.Onvif.Exceptions;

internal class RelayOutputController : OnvifStreamSourceBase
{
    private int _inputConnectorCount;
    private int _relayOutputCount;
    private RelayOutput[] _relayOutputs;

    public int InputConnectorCount => _inputConnectorCount;
    public int RelayOutputCount => _relayOutputCount;

    /// <summary>
    /// No sub-stream entries are passed, since this class only uses device IO.
    /// </summary>
    public RelayOutputController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams, null, false, false) { }

    public void LoadIoInfo()
    {
        // InitializeDevice throws when the capabilities cannot be read; the device and IO parts of
        // them may still be missing.
        InitializeDevice();

        // The counts stay 0 when the capabilities have no IO section.
        if (DeviceCapabilities != null && DeviceCapabilities.Device != null && DeviceCapabilities.Device.IO != null)
        {
            _inputConnectorCount = DeviceCapabilities.Device.IO.InputConnectors;
            _relayOutputCount = DeviceCapabilities.Device.IO.RelayOutputs;
        }

        // A device that reports no relay outputs is treated the same as a failed request.
        if (!CommandRunner.TryExecute(LoadRelayOutputs) || _relayOutputs == null || _relayOutputs.Length == 0)
        {
            throw new OnvifException("Не удалось получить информацию о выходах устройства");
        }

        foreach (var output in _relayOutputs)
        {
            if (output.Properties.Mode == RelayMode.Monostable)
            {
                // The mode is changed on the local copy before sending it. The result of the set
                // call is ignored, so a failed update leaves the local copy bistable anyway.
                output.Properties.Mode = RelayMode.Bistable;

                CommandRunner.TryExecute(factory =>
                {
                    using (var deviceClient = factory.CreateDeviceClient())
                    {
                        deviceClient.SetRelayOutputSettings(output.token, output.Properties);
                    }
                });
            }
        }
    }

    /// <summary>
    /// portId is a zero-based index into the relays from LoadIoInfo. A state of 1 means active, and
    /// any other value means inactive.
    /// </summary>
    public void SetRelayState(int portId, int state)
    {
        if (portId >= _relayOutputs.Length)
            throw new ArgumentOutOfRangeException("portId");

        var switched = CommandRunner.TryExecute(factory =>
        {
            using (var deviceClient = factory.CreateDeviceClient())
            {
                deviceClient.SetRelayOutputState(_relayOutputs[portId].token, state == 1 ? RelayLogicalState.active : RelayLogicalState.inactive);
            }
        });

        if (!switched)
        {
            throw new OnvifException("Не удалось изменить состояние выхода устройства");
        }
    }

    private void LoadRelayOutputs(OnvifClientFactory factory)
    {
        using (var deviceClient = factory.CreateDeviceClient())
        {
            _relayOutputs = deviceClient.GetRelayOutputs();
        }
    }
}
