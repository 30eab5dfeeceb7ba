using System;
using Gardalor.IpDevices.Events;
using Gardalor.OrionCOMPacket;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// What the bridge knows of a bound camera from its channel's events (SyncThread.OnRealTimeChannelEvent): whether it
    /// is connected and whether it is in a motion alarm; Settings are the camera's own settings of the bridge.
    /// </summary>
    public class OrionCameraState
    {
        public OrionCameraState(OrionCameraSettings settings)
        {
            Settings = settings;
        }

        public OrionCameraSettings Settings { get; private set; }

        public bool IsConnected { get; set; }

        public bool IsMotion { get; set; }

        /// <summary>
        /// Takes a channel event of the camera the alarm system numbers orionId: the connection events (of the info
        /// channel to the camera's server, of the camera's device) and the motion detector's events change the state,
        /// and a change gives the camera's packet for the alarm system (null for none). Motion alarms go only while the
        /// camera's motion detector is enabled.
        /// </summary>
        public OrionEventPacket ApplyChannelEvent(int orionId, RawEvent rawEvent)
        {
            var established = rawEvent as EstablishedInfoChannelConnectionEvent;
            if ((established != null && !established.IsJustStarted) || rawEvent is EstablishedPhysicalConnectionDeviceEvent)
            {
                if (!IsConnected)
                {
                    IsConnected = true;
                    return new OrionEventPacket(orionId, OrionCameraEvent.OnCameraConnected, DateTime.Now);
                }
            }
            else if (rawEvent is NoInfoChannelConnection || rawEvent is DisconnectingDeviceEvent)
            {
                if (IsConnected)
                {
                    IsConnected = false;
                    return new OrionEventPacket(orionId, OrionCameraEvent.OnCameraDisconnected, DateTime.Now);
                }
            }
            else if (rawEvent is ConnectionAbortedDeviceEvent || rawEvent is NoDataConnectionDeviceEvent)
            {
                if (IsConnected)
                {
                    IsConnected = false;
                    return new OrionEventPacket(orionId, OrionCameraEvent.OnCameraConnectionLost, DateTime.Now);
                }
            }
            else if (rawEvent is MotionDetectionEvent)
            {
                if (!IsMotion && Settings.IsMDEnabled)
                {
                    IsMotion = true;
                    return new OrionEventPacket(orionId, OrionCameraEvent.OnMDetectorAlarmBegin, DateTime.Now);
                }
            }
            else if (rawEvent is NoMotionDetectionEvent)
            {
                if (IsMotion)
                {
                    IsMotion = false;
                    if (Settings.IsMDEnabled)
                    {
                        return new OrionEventPacket(orionId, OrionCameraEvent.OnMDetectorAlarmEnd, DateTime.Now);
                    }
                }
            }
            return null;
        }
    }
}
