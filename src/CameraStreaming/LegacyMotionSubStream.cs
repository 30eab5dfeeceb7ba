/*
 * Obsolete motion sub-stream that takes motion regions from an ONVIF events listener shared by the
 * streams of one camera. OpenStream acquires the listener from SharedInstanceCache under a key
 * made of address, HTTP port and RTSP port, with CreateEventsListener as the factory. It
 * subscribes to the listener's region and state events and forwards them to NotifyMotionRegions
 * and NotifyStateChanged. PlaybackLoop only idles, and ClearSources unsubscribes and releases the
 * listener.
 */
using System;
using System.Threading;
using System.Windows;
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;

namespace CameraStreaming
{
    [Obsolete("Устарел от 24.05.2018. Вместо этого использовать \"OnvifAlarmSubStream\"")]
    internal class LegacyMotionSubStream : LegacyHttpCameraStream
    {
        OnvifEventsListener eventsListener;
        private readonly String listenerKey = null;

        public LegacyMotionSubStream(ConnectionParameters ConnectionParameters, SubStreamParameters SubStreamParameters)
            : base(ConnectionParameters, SubStreamParameters)
        {
            Int32 Port = ConnectionInfoProvider.GetHttpPort(ConnectionParameters, 80);
            // Ports default to 80 and RtspDefaults.DefaultPort; for address A with ports 8080 and
            // 8554 the key is "A:8080:8554", so streams of one camera map to one listener.
            Int32 RtspPort = ConnectionInfoProvider.GetRtspPort(ConnectionParameters, RtspDefaults.DefaultPort);

            //Настройки для mdResultProvider для предотвращения создания нескольких копий для одной камеры
            listenerKey = string.Format("{0}:{1}:{2}", ConnectionParameters.Address, Port, RtspPort);
        }

        protected override bool OpenStream(CancellationToken CloseConnectionSignal)
        {
            this.eventsListener = SharedInstanceCache<OnvifEventsListener>.Acquire(listenerKey, CreateEventsListener);

            this.eventsListener.MotionRegionsChanged += new EventHandler<ValueEventArgs<Rect[]>>(this.OnMotionRegionsChanged);
            this.eventsListener.StateChanged += new EventHandler(this.OnListenerStateChanged);

            // Returns true without checking whether the listener is connected.
            return true;
        }

        protected override void ClearSources()
        {
            if (this.eventsListener != null)
            {
                // Removal works with new delegate instances because delegates compare equal by
                // target and method.
                this.eventsListener.MotionRegionsChanged -= new EventHandler<ValueEventArgs<Rect[]>>(this.OnMotionRegionsChanged);
                this.eventsListener.StateChanged -= new EventHandler(this.OnListenerStateChanged);

                this.eventsListener.Dispose();
                SharedInstanceCache<OnvifEventsListener>.Release(listenerKey);
            }
        }

        protected override void PlaybackLoop(CancellationToken CloseConnectionSignal)
        {
            //В MD Result Provider'е есть свои ворк треды - дождаться когда можно покинуть PlaybackLoop()
            while (!IsStreamInactive && !CloseConnectionSignal.IsCancellationRequested)  //IsStreamInactive - признак того, что поток не активен
            {
                // The exit conditions are checked every 750 ms, so ending the loop after
                // cancellation can take up to that long.
                Thread.Sleep(750);
            }
        }

        private OnvifEventsListener CreateEventsListener()
        {
            // "PT14S" is an ISO 8601 duration of 14 seconds; the listener is started before it is
            // returned, so the cached instance is already running.
            var listener = new OnvifEventsListener(new StreamRequestOptions(GetDeviceSettings(), GetStreamParameters(), "PT14S", true, false, true));
            listener.Start();
            return listener;
        }

        private void OnMotionRegionsChanged(Object sender, ValueEventArgs<Rect[]> e) => NotifyMotionRegions(e.Value);

        private void OnListenerStateChanged(Object sender, EventArgs e) => NotifyStateChanged();
    }
}
