/*
 * Switches an ONVIF device's relay outputs to bistable mode and then drives single relays active
 * or inactive. ConfigureBistableRelays must run before SetRelayState, because it fills the cached
 * relay list that SetRelayState indexes. Each device call goes through the Invoker and opens its
 * own device client inside a using block.
 */
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifDeviceManagment;
using System;

internal class RelayController : OnvifDeviceBase
{
    private RelayOutput[] _relayOutputs;
    private int _inputConnectors;
    private int _relayOutputCount;

    public int InputConnectors
    {
        get
        {
            return this._inputConnectors;
        }
    }

    public int RelayOutputCount
    {
        get
        {
            return this._relayOutputCount;
        }
    }

    public RelayController(ConnectionParameters conParams) :
        base(conParams, null, false, false)
    {
    }

    private void LoadRelayOutputs(OnvifClientFactory factory)
    {
        using (var devClient = factory.CreateDeviceClient(true))
        {
            this._relayOutputs = devClient.GetRelayOutputs();
        }
    }

    public void ConfigureBistableRelays()
    {
        this._hqtnzkjULUFMfunl7W2B7e2etTQ();

        var m = this.DeviceCapabilities;
        // If the capabilities lack an IO section, both counts stay zero.
        if (m.Device != null && m.Device.IO != null)
        {
            this._inputConnectors = m.Device.IO.InputConnectors;
            this._relayOutputCount = m.Device.IO.RelayOutputs;
        }
        var res = this.Invoker._G8V5UHKiqvh1bs9BrW3VdyZblDN(this.LoadRelayOutputs);
        // Throws if the Invoker reports failure or the device returns no relays.
        if (!res || this._relayOutputs == null || this._relayOutputs.Length == 0)
            throw new OnvifException("Не удалось получить информацию о выходах устройства");

		foreach (var relay in this._relayOutputs)
		{
			if (relay.Properties.Mode == RelayMode.Monostable)
			{
                var temp = relay;
				// The cached relay is changed in place, so the list stays in step with the
				// settings sent below.
				relay.Properties.Mode = RelayMode.Bistable;
			    this.Invoker._G8V5UHKiqvh1bs9BrW3VdyZblDN(delegate (OnvifClientFactory factory)
			    {
			        using (var devClient = factory.CreateDeviceClient(true))
			        {
			            devClient.SetRelayOutputSettings(temp.token, temp.Properties);
			        }
			    });
			}
		}
    }

	public void SetRelayState(int portId, int state)
    {
        // portId is a zero-based index into the cached relay list, not a device token.
        if (portId >= this._relayOutputs.Length)
            throw new ArgumentOutOfRangeException("portId");

        var doorToken = this._relayOutputs[portId].token;
        // Only state 1 means active; any other value, such as 0 or 2, gives inactive.
        var enableState = state == 1 ? RelayLogicalState.active : RelayLogicalState.inactive;
        
        this.Invoker._G8V5UHKiqvh1bs9BrW3VdyZblDN(delegate (OnvifClientFactory factory)
        {
            using (var devClient = factory.CreateDeviceClient(true))
            {
                devClient.SetRelayOutputState(doorToken, enableState);
            }
        });
    }
}
