/*
 * Turns access events into raw events for the host. Forward first asks ShouldForward whether the
 * event passes the channel's object filter. It then flattens the event type, first door, device,
 * user and user group into a BiostarRawEvent and hands it to the generate-event delegate. The
 * delegate and the receiving settings are both fixed in the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor.Action_;
using Gardalor.RealTimeFrameProviding;
using CalneTia;
using CalneTia.Common;
using CalneTia.Settings.ChannelSettings;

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

        public void Forward(AccessEvent eventArgs)
        {
            if (!ShouldForward(eventArgs))
                return;
            // Missing nodes and missing properties both become empty strings, so every string
            // field of the raw event is non-null.
            string empty = string.Empty;
            AlertSettings info = eventArgs.EventType;
            // Only the first listed door is reported; a null or empty door list leaves DoorId and
            // DoorName empty.
            Door2 doorNode = eventArgs.Doors?.FirstOrDefault();
            DeviceId deviceNode = eventArgs.Device;
            EventUser userNode = eventArgs.User;
            // info.Code is parsed for both code fields, so a non-numeric code throws
            // FormatException and no event is generated.
            BiostarRawEvent rawEvent = new BiostarRawEvent()
            {
                EventTypeCode = int.Parse(info.Code),
                EventTypeNumberCode = int.Parse(info.Code),
                EventTypeDescription = info.Description,
                Index = eventArgs.Index,
                DeviceId = deviceNode?.Id ?? empty,
                DeviceName = deviceNode?.Name ?? empty,
                DoorId = doorNode?.Id ?? empty,
                DoorName = doorNode?.Name ?? empty,
                UserId = userNode?.UserId ?? empty,
                UserName = userNode?.Name ?? empty,
                UserGroupId = eventArgs.UserGroup?.GroupId ?? empty,
                UserGroupName = eventArgs.UserGroup?.GroupName ?? empty
            };
            _generateEventDelegate((RawEvent)rawEvent, false);
        }

        private bool ShouldForward(AccessEvent eventArgs)
        {
            // An event tied to neither a door nor a device is dropped even when filtering is off.
            if (eventArgs.Doors == null && eventArgs.Device == null)
                return false;
            if (!_eventReceivingSettings.IsObjectFilteringEnabled)
                return true;
            // With filtering on, a device match is checked first: if the device list holds Id "5"
            // and the event's device has Id "5", the event is forwarded whatever its doors are.
            foreach (BiostarMonitoringObject deviceMonitoring in _eventReceivingSettings.DeviceMonitoringList)
            {
                if (deviceMonitoring.Id == eventArgs.Device?.Id)
                    return true;
            }
            foreach (BiostarMonitoringObject doorMonitoring in _eventReceivingSettings.DoorMonitoringList)
            {
                // The copy gives the lambda below this iteration's entry to capture.
                BiostarMonitoringObject currentDoorMonitoring = doorMonitoring;
                IList<Door2> doors = eventArgs.Doors;
                // This is the same as doors != null && doors.Any(...): a null door list never
                // matches, and one matching door among several is enough.
                bool? nullable = doors != null ? new bool?(doors.Any(d => d.Id == currentDoorMonitoring.Id)) : new bool?();
                bool flag = true;
                if (nullable.GetValueOrDefault() == flag & nullable.HasValue)
                    return true;
            }
            // With filtering on, an event with no device or door match is dropped.
            return false;
        }
    }
