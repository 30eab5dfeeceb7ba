/*
 * Drives a camera's relay outputs over ONVIF. LoadDeviceIo must run before SetRelayState: it loads
 * the capabilities through the base class, reads the input and relay counts, and caches the
 * device's relay output list. It then switches every monostable relay to bistable. SetRelayState
 * addresses a relay by its index in that cached list and sends an active or inactive state to it.
 */
using System;
using System.ServiceModel;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifDeviceManagment;
using RelayOutput = Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RelayOutput;
using RelayLogicalState = Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RelayLogicalState;
using RelayMode = Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement.RelayMode;

internal class RelayOutputCamera : OnvifCameraBase
{
    /// <summary>
    /// Both counts stay 0 when the capabilities carry no Device IO section.
    /// </summary>
    private int inputN;
    private int outputN;

    public int InputCount => inputN;

    public int RelayCount => outputN;

    /// <summary>
    /// Filled by LoadDeviceIo and indexed by SetRelayState; it is null until LoadDeviceIo has run.
    /// </summary>
    private RelayOutput[] outputInfos;

    public RelayOutputCamera(ConnectionParameters conParams) : base(conParams, null, false, false) { }

    public void LoadDeviceIo()
    {
        LoadCapabilities();

        if (DeviceCapabilities.Device != null && DeviceCapabilities.Device.IO != null)
        {
            inputN = DeviceCapabilities.Device.IO.InputConnectors;
            outputN = DeviceCapabilities.Device.IO.RelayOutputs;
        }

        if (!RequestExecutor.ExecuteWithRetry(factory =>
            {
                using (var client = factory.CreateDeviceClient(true))
                {
                    outputInfos = client.GetRelayOutputs();
                }
            }) || outputInfos == null || outputInfos.Length == 0)
        {
            // An empty relay list is treated as a failure, the same as a failed request, so
            // SetRelayState never runs against a loaded camera that has no outputs.
            throw new OnvifException("Не удалось получить информацию о выходах устройства");
        }

        ConfigureBistableRelays();
    }

    public void SetRelayState(int portId, int outputValue)
    {
        // portId is a zero-based index into the cached relay list, not a relay token.
        if (portId >= outputInfos.Length)
        {
            throw new ArgumentOutOfRangeException(nameof(portId));
        }
        // Only the value 1 means active. Every other value, including 0 and 2, sends inactive.
        var relayState = outputValue == 1 ?
                             RelayLogicalState.active :
                             RelayLogicalState.inactive;
 
        if (!RequestExecutor.ExecuteWithRetry(factory =>
            {
                using (var client = factory.CreateDeviceClient(true))
                {
                    client.SetRelayOutputState(outputInfos[portId].token, relayState);
                }
            }))
        {
            throw new OnvifException("Не удалось установить состояние выхода устройства");
        }
    }

    /// <summary>
    /// Корректировка параметров выходов: в некоторых камерах выходы не настроены правильно.
    /// </summary>
    protected virtual void ConfigureBistableRelays()
    {
        foreach (var relayOutput in outputInfos)
        {
            if (relayOutput.Properties.Mode == RelayMode.Monostable)
            {
                // The cached Properties object is changed in place before the request is sent. The
                // executor's result is ignored, so the cache shows bistable even if the device
                // rejects the change.
                relayOutput.Properties.Mode = RelayMode.Bistable;
                RequestExecutor.ExecuteWithRetry(b =>
                                         {
                                             using (var client = b.CreateDeviceClient(true))
                                             {
                                                 client.SetRelayOutputSettings(relayOutput.token, relayOutput.Properties);
                                             }
                                         });
            }
        }
    }
}
