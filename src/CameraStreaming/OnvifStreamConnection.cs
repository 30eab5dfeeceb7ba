/*
 * Carries no media itself but keeps an ONVIF events listener alive, shared by connections to the
 * same host and port through SharedInstanceCache. OpenStream gets or creates the listener,
 * subscribes to input and motion events according to the stream types, and then blocks until the
 * listener connects or fails. PlaybackLoop polls every 500 ms until a stop request, cancellation
 * or listener failure. ClearSources releases this connection's hold on the cache entry.
 */
using Gardalor.IpDevices.Registration;
using System;
using System.Threading;
using StreamHelpers;

namespace CameraStreaming
{
    public class OnvifStreamConnection : LegacyHttpCameraStream
    {
        private OnvifEventsListener eventsListener;
        private readonly string listenerKey = null;

        public OnvifStreamConnection(Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters, Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParameters) : base(connectionParameters, subStreamParameters)
        {
            string host = ConnectionInfoProvider.GetHost(connectionParameters);
            int port = ConnectionInfoProvider.GetPort(connectionParameters, 80);
            listenerKey = host + port.ToString();
        }

        protected override bool OpenStream(CancellationToken cancellationToken)
        {
            // The factory runs only when no listener is cached under the key, so a shared listener
            // is started once by whichever connection creates it.
            this.eventsListener = SharedInstanceCache<OnvifEventsListener>.GetOrCreate(this.listenerKey, ((Func<OnvifEventsListener>)(() =>
            {
                OnvifEventsListener listener = new OnvifEventsListener(this.CreateConnectionOptions());
                listener.Start();
                return listener;
            })));
            if (base.GetStreamTypes().HasFlag(Gardalor.IpDevices.ChannelStreamTypes.Audio))
            {
                // The Audio flag controls the input-change subscription, which is reported through
                // RaiseResolutionChanged.
                eventsListener.InputChanged += (sender, arg) => this.RaiseResolutionChanged(arg.InputIndex(), arg.InputState());
            }
            if (base.GetStreamTypes().HasFlag(Gardalor.IpDevices.ChannelStreamTypes.Motion))
            {
                eventsListener.MotionRegionsChanged += (sender, arg) => this.RaiseMotionRegions(arg.Value);
                // Any listener state change raises a motion reset.
                eventsListener.StateChanged += (sender, arg) => RaiseMotionReset();
            }
            // Polls every 100 ms and returns false only when the listener reports failure.
            return WaitForConnection();
        }

        protected virtual StreamRequestOptions CreateConnectionOptions()
        {
            // "PT14S" is an ISO 8601 duration of 14 seconds.
            return new StreamRequestOptions(this.DeviceSettings, this.GetConnectionInfo(), "PT14S", true, false, false);
        }

        protected virtual void RaiseResolutionChanged(int inputIndex, int inputState)
        {
            base.OnResolutionChanged(inputIndex, inputState);
        }

        protected override void ClearSources()
        {
            if (eventsListener != null)
            {
                // Releases only when OpenStream obtained a listener; the field itself is not
                // cleared.
                SharedInstanceCache<OnvifEventsListener>.Release(listenerKey);
            }
        }

        protected override void PlaybackLoop(CancellationToken cancellationToken)
        {
            while (!IsStopRequested && !cancellationToken.IsCancellationRequested && !IsClientFailed())
            {
                Thread.Sleep(500);
            }
        }

        protected bool IsClientFailed()
        {
            // Needs the listener set by OpenStream; called earlier it dereferences null.
            return this.eventsListener.ConnectionStatus == MideDor.DevCon.Onvif.Core.ConnectionStatus.Failure;
        }

        private bool WaitForConnection()
        {
            while (this.eventsListener.ConnectionStatus != MideDor.DevCon.Onvif.Core.ConnectionStatus.Connected)
            {
                if (IsClientFailed())
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }
    }
}
