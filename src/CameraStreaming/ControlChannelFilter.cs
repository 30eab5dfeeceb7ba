/*
 * Wraps a PTZ controller so that move commands the supplied filter rejects are dropped before they
 * reach the base controller.
 */
using Gardalor.RealTimeFrameProviding;
using StreamHelpers;

namespace CameraStreaming
{
    class ControlChannelFilter : PtzController
    {
        private readonly PtzCommandFilter commandFilter;

        public ControlChannelFilter(ConnectionParameters connectionSettings, PtzCommandFilter filter)
            : base(connectionSettings, new PtzCommandSender(connectionSettings))
        {
            commandFilter = filter;
        }

        public override void PtzMoveTo(int command, int topSpeed)
        {
            if (commandFilter.ShouldSkip(command)) { return; }

            base.PtzMoveTo(command, topSpeed);
        }

        /// <summary>
        /// Calls the base directly, bypassing the filter, and sends command 0 first with speed 1
        /// and then with speed 0.
        /// </summary>
        public void SendStopCommand()
        {
            base.PtzMoveTo(0, 1);
            base.PtzMoveTo(0, 0);
        }
    }
}
