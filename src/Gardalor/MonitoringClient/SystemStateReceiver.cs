/*
 * Polls the monitoring server for system state on a background thread and publishes each result
 * through NewStateReceived. Start begins a loop that sends a request to MonServerUrl, raises the
 * event and then sleeps 5 seconds. A failed request shows an exception window but still raises the
 * event with a null SystemState, so subscribers must handle null. Handlers run on the polling
 * thread.
 */
using System;
using System.Threading;
using Gardalor.ClientServer;
using Gardalor.GUI;
using Gardalor.Monitoring;

namespace Gardalor.MonitoringClient
{
    public delegate void NewStateReceivedEventHandler(object sender, NewStateReceivedEventArgs ea);

    public class SystemStateReceiver
    {
        private readonly MonAuthData _monAuthData;

        public SystemStateReceiver(MonAuthData monAuthData)
        {
            _monAuthData = monAuthData;
        }

        public void Start()
        {
            // A background thread does not keep the process alive, and each Start call begins a
            // separate polling loop.
            new Thread(WorkFunc) { IsBackground = true }.Start();
        }

        public event NewStateReceivedEventHandler NewStateReceived;

        private void WorkFunc()
        {
            while (true)
            {
                VideoSystemState state = null;
                try
                {
                    // A response of another type throws InvalidCastException, which is handled
                    // like a failed request.
                    state = (VideoSystemState)new MonitoringSystemStateRequest(_monAuthData.MonServerUrl).Execute();
                }
                catch (Exception e)
                {
                    ExceptionWindow.Show(e, @"Ошибка при получении состояния системы.");
                }

                FireNewStateReceivedEvent(state);

                Thread.Sleep(5000);
            }
        }

        private void FireNewStateReceivedEvent(VideoSystemState state)
        {
            // Copying the delegate first keeps a handler removed on another thread from turning it
            // null between the check and the call.
            var e = NewStateReceived;
            e?.Invoke(this, new NewStateReceivedEventArgs { SystemState = state });
        }
    }

    public class NewStateReceivedEventArgs : EventArgs
    {
        public VideoSystemState SystemState { get; set; }
    }

    public class MonAuthData
    {
        public string MonServerUrl { get; set; }
    }
}
