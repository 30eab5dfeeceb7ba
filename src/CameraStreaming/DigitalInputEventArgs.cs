/*
 * Carries one digital input reading, an index and a state set once in the constructor, to event
 * handlers, which read them back through two accessor methods.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Enums;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifDeviceManagment;
using MideDor.OnvifEvents;
using MideDor.OnvifMedia;
using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
    public class DigitalInputEventArgs : EventArgs
    {
/// <summary>
/// Neither value is checked, so negatives and any other int pass through as given.
/// </summary>
private readonly int inputIndex;
        private readonly int inputState;

public DigitalInputEventArgs(int index, int state)
        {
            inputIndex = index;
            inputState = state;
        }

public int InputIndex()
        {
            return inputIndex;
        }

public int InputState()
        {
            return inputState;
        }
    }
}
