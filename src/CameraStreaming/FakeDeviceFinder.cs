/*
 * Implements DeviceEvents.IDetectionRule with search and disposal methods that do nothing. Its
 * only working part is a list of device-found handlers that can be changed from several threads
 * without a lock.
 */
using System;
using System.Collections.Generic;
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
    internal class FakeDeviceFinder : DeviceEvents.IDetectionRule, IDisposable
    {
    private EventHandler<DeviceEvents.DeviceFoundEventArgs> deviceFound;

public string DeviceFinderName => "FakeDeviceFinderNetCore";

public void StartSearch()
    {
    }

public void StopSearch()
    {
    }

    public void Dispose()
    {
    }

/// <summary>
/// Combines the handler into the delegate that was read and swaps the result in with
/// CompareExchange only if the field still holds that value. If another thread changed it first,
/// the loop retries on the fresh value, so no concurrent change is lost.
/// </summary>
public void AddDeviceFoundHandler(EventHandler<DeviceEvents.DeviceFoundEventArgs> handler)
    {
        var current = deviceFound;
        EventHandler<DeviceEvents.DeviceFoundEventArgs> original;
        do
        {
            original = current;
            var combined = (EventHandler<DeviceEvents.DeviceFoundEventArgs>)Delegate.Combine(original, handler);
            current = System.Threading.Interlocked.CompareExchange(ref deviceFound, combined, original);
        } while (current != original);
    }

public void RemoveDeviceFoundHandler(EventHandler<DeviceEvents.DeviceFoundEventArgs> handler)
    {
        var current = deviceFound;
        EventHandler<DeviceEvents.DeviceFoundEventArgs> original;
        do
        {
            original = current;
            // Delegate.Remove yields null once the last handler is removed, and leaves the list as
            // it was for a handler not in it.
            var remaining = (EventHandler<DeviceEvents.DeviceFoundEventArgs>)Delegate.Remove(original, handler);
            current = System.Threading.Interlocked.CompareExchange(ref deviceFound, remaining, original);
        } while (current != original);
    }
    }
}
