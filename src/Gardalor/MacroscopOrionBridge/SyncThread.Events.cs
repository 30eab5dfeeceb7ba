using System;
using Gardalor.OrionCOMPacket;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.MacroscopOrionBridge
{
    public partial class SyncThread
    {
        /// <summary>
        /// Takes the bound cameras' channel events from the channels' event queue (posted to the context's
        /// synchronization context): the first event of a camera makes its state (the sync thread waits for every
        /// created channel's); each change of the state (OrionCameraState.ApplyChannelEvent) goes to the alarm system
        /// as the camera's packet, queued behind the datagrams before it. Events of unbound cameras are dropped.
        /// </summary>
        private void OnRealTimeChannelEvent(object state)
        {
            try
            {
                CoreEvent coreEvent;
                while ((coreEvent = _channelsEventQueue.Dequeue(0)) != null)
                {
                    OrionEventPacket packet;
                    lock (Settings.Instance.MacroscopIds)
                    {
                        int index = Settings.Instance.MacroscopIds.IndexOf(coreEvent.ChannelId);
                        if (index == -1 || Settings.Instance.OrionIds[index] == -1)
                        {
                            continue;
                        }
                        lock (_orionCamerasStates)
                        {
                            OrionCameraState cameraState;
                            if (!_orionCamerasStates.TryGetValue(index, out cameraState))
                            {
                                cameraState = new OrionCameraState(Settings.Instance.GetCameraSettings(coreEvent.ChannelId));
                                _orionCamerasStates.Add(index, cameraState);
                            }
                            packet = cameraState.ApplyChannelEvent(Settings.Instance.OrionIds[index], coreEvent.RawEvent);
                        }
                    }
                    if (packet != null)
                    {
                        var datagram = new OrionDatagram(OrionOpcode.ClientEvent);
                        datagram.AddPacket(packet);
                        _eventsQueue.Enqueue(new EventToOrion(datagram));
                    }
                }
            }
            catch (Exception ex)
            {
                Program.HandleException(ex);
            }
        }
    }
}
