using System.Collections.Generic;
using System.Linq;
using Gardalor.Action_;
using Gardalor.RealTimeFrameProviding;
using CalneTia;
using CalneTia.Settings.ChannelSettings;

/// <summary>
/// Turns access-control events into raw events. Only events that name a door or a device are passed
/// on, and the configured device and door lists are applied when filtering is on.
/// </summary>
internal class BiostarEventForwarder
    {
        private readonly GenerateEventDelegate _generateEventDelegate;
        private readonly EventReceivingSettings _eventReceivingSettings;

        public BiostarEventForwarder(
            GenerateEventDelegate generateEventDelegate,
            EventReceivingSettings eventReceivingSettings)
        {
            _generateEventDelegate = generateEventDelegate;
            _eventReceivingSettings = eventReceivingSettings;
        }

        public void Forward(BiostarEventArgs eventArgs)
        {
            if (!ShouldForward(eventArgs))
                return;
            // Any missing device, door, user or group leaves its fields empty rather than null.
            // When an event lists several doors, only the first door's id and name are sent.
            string empty = string.Empty;
            BiostarEventType info = eventArgs.GetEventType();
            BiostarObjectInfo doorNode = eventArgs.GetDoors()?.FirstOrDefault();
            BiostarDeviceInfo deviceNode = eventArgs.GetDevice();
            BiostarUser userNode = eventArgs.GetUser();
            // int.Parse throws on a code that isn't numeric. That exception is not caught here, so
            // it reaches the caller.
            BiostarRawEvent rawEvent = new BiostarRawEvent()
            {
                EventTypeCode = int.Parse(info.GetCode()),
                EventTypeNumberCode = int.Parse(info.GetCode()),
                EventTypeDescription = info.GetDescription(),
                Index = eventArgs.GetIndex(),
                DeviceId = deviceNode?.GetId() ?? empty,
                DeviceName = deviceNode?.GetName() ?? empty,
                DoorId = doorNode?.GetId() ?? empty,
                DoorName = doorNode?.GetName() ?? empty,
                UserId = userNode?.GetUserId() ?? empty,
                UserName = userNode?.GetName() ?? empty,
                UserGroupId = eventArgs.GetUserGroup()?.GetId() ?? empty,
                UserGroupName = eventArgs.GetUserGroup()?.GetName() ?? empty
            };
            _generateEventDelegate((RawEvent)rawEvent, false);
        }

        private bool ShouldForward(BiostarEventArgs eventArgs)
        {
            // An event with neither doors nor a device is dropped, even when filtering is off.
            if (eventArgs.GetDoors() == null && eventArgs.GetDevice() == null)
                return false;
            if (!_eventReceivingSettings.IsObjectFilteringEnabled)
                return true;
            // A device match is checked first. If there is no device, the id compares as null, so
            // only a null entry in the list can match it.
            foreach (BiostarMonitoringObject deviceMonitoring in _eventReceivingSettings.DeviceMonitoringList)
            {
                if (deviceMonitoring.Id == eventArgs.GetDevice()?.GetId())
                    return true;
            }
            foreach (BiostarMonitoringObject doorMonitoring in _eventReceivingSettings.DoorMonitoringList)
            {
                BiostarMonitoringObject currentDoorMonitoring = doorMonitoring;
                IList<BiostarObjectInfo> doors = eventArgs.GetDoors();
                // A null door list gives no value, so it counts as no match rather than throwing.
                bool? nullable = doors != null ? new bool?(doors.Any(d => d.GetId() == currentDoorMonitoring.Id)) : new bool?();
                bool flag = true;
                if (nullable.GetValueOrDefault() == flag & nullable.HasValue)
                    return true;
            }
            return false;
        }
    }
